// Stand-in for EasyNetQ's old API, as DistributedEventBus and DistributedEventBusSubscriptor call
// it, handing on to RabbitMQ.Client: an exchange for each message type, a queue for each type and
// subscription id, JSON bodies.
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using EasyNetQ.Topology;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;

namespace EasyNetQ
{
    public interface IBus : IDisposable
    {
        ISubscriptionResult Subscribe<T>(string subscriptionId, Action<T> onMessage) where T : class;
        Task PublishAsync<T>(T message) where T : class;
        IAdvancedBus Advanced { get; }
    }

    public interface IAdvancedBus
    {
        void QueuePurge(IQueue queue);
    }

    public interface ISubscriptionResult : IDisposable
    {
        IQueue Queue { get; }
    }

    public static class RabbitHutch
    {
        /// <summary>
        /// The connection string holds key=value pairs separated by ';': host, port, username,
        /// password and virtualHost.
        /// </summary>
        public static IBus CreateBus(string connectionString)
        {
            var factory = new ConnectionFactory();
            foreach (var pair in connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(new[] { '=' }, 2)))
            {
                var value = pair[1].Trim();
                switch (pair[0].Trim().ToLowerInvariant())
                {
                    case "host": factory.HostName = value; break;
                    case "port": factory.Port = int.Parse(value); break;
                    case "username": factory.UserName = value; break;
                    case "password": factory.Password = value; break;
                    case "virtualhost": factory.VirtualHost = value; break;
                }
            }
            // Connects at once and throws if the broker cannot be reached, unlike EasyNetQ, which
            // returns the bus and keeps trying to connect in the background.
            return new RabbitBus(factory.CreateConnection());
        }
    }

    internal class RabbitBus : IBus, IAdvancedBus
    {
        private readonly IConnection connection;
        private readonly IModel publishChannel;

        public RabbitBus(IConnection connection)
        {
            this.connection = connection;
            publishChannel = connection.CreateModel();
        }

        public IAdvancedBus Advanced
        {
            get { return this; }
        }

        public ISubscriptionResult Subscribe<T>(string subscriptionId, Action<T> onMessage) where T : class
        {
            var channel = connection.CreateModel();
            var exchange = DeclareExchange<T>(channel);
            var queue = new Queue(exchange + "_" + subscriptionId);
            channel.QueueDeclare(queue.Name, true, false, false, null);
            channel.QueueBind(queue.Name, exchange, "#");

            var consumer = new EventingBasicConsumer(channel);
            consumer.Received += (sender, delivery) =>
            {
                // If onMessage throws, the message is never acked and stays unacknowledged on this
                // channel, unlike EasyNetQ, which moves a failed message to its error queue and
                // acks it.
                onMessage(JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(delivery.Body.ToArray())));
                channel.BasicAck(delivery.DeliveryTag, false);
            };
            var consumerTag = channel.BasicConsume(queue.Name, false, consumer);
            return new SubscriptionResult(queue, channel, consumerTag);
        }

        public Task PublishAsync<T>(T message) where T : class
        {
            lock (publishChannel)
            {
                var exchange = DeclareExchange<T>(publishChannel);
                var properties = publishChannel.CreateBasicProperties();
                properties.Persistent = true;
                properties.ContentType = "application/json";
                publishChannel.BasicPublish(exchange, string.Empty, properties, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)));
            }
            return Task.FromResult(0);
        }

        public void QueuePurge(IQueue queue)
        {
            lock (publishChannel)
            {
                publishChannel.QueuePurge(queue.Name);
            }
        }

        public void Dispose()
        {
            publishChannel.Close();
            connection.Close();
        }

        private static string DeclareExchange<T>(IModel channel)
        {
            var exchange = typeof(T).FullName + ", " + typeof(T).Assembly.GetName().Name;
            channel.ExchangeDeclare(exchange, ExchangeType.Topic, true, false, null);
            return exchange;
        }
    }

    internal class SubscriptionResult : ISubscriptionResult
    {
        private readonly IModel channel;
        private readonly string consumerTag;

        public SubscriptionResult(IQueue queue, IModel channel, string consumerTag)
        {
            Queue = queue;
            this.channel = channel;
            this.consumerTag = consumerTag;
        }

        public IQueue Queue { get; private set; }

        /// <summary>
        /// Ends the consumer; the queue stays and keeps collecting messages.
        /// </summary>
        public void Dispose()
        {
            channel.BasicCancel(consumerTag);
            channel.Close();
        }
    }
}
