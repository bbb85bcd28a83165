// Stand-in for EasyNetQ's queue topology type: a queue known by its name.
namespace EasyNetQ.Topology
{
    public interface IQueue
    {
        string Name { get; }
    }

    internal class Queue : IQueue
    {
        public Queue(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
