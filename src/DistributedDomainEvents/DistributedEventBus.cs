/*
 * Wraps an EasyNetQ bus created from a RabbitMQ connection string, so callers can subscribe by
 * tag, publish messages and purge a subscription's queue. Subscribe and Publish log failures
 * through Tracker instead of throwing them.
 */
using System;
using System.Threading.Tasks;
using EasyNetQ;
using Infrastructure.Core.Logging.Insights;

namespace Infrastructure.Core.DistributedDomainEvents
{
    public class DistributedEventBus : IDisposable
    {
        private readonly IBus bus;

        public DistributedEventBus(string connectionString)
        {
            bus = RabbitHutch.CreateBus(connectionString);
        }

        /// <summary>
        /// When subscribing throws, the error is logged and null is returned, so callers must check
        /// for null before they purge or dispose.
        /// </summary>
        public DistributedEventBusSubscriptor Subscribe<T>(string subscriptionTag, Action<T> onMessage) where T : class
        {
            DistributedEventBusSubscriptor subscriptor = null;
            try
            {
                subscriptor = new DistributedEventBusSubscriptor(bus.Subscribe(subscriptionTag, onMessage));
            }
            catch (Exception ex)
            {
                Tracker.Exception(ex);
            }
            return subscriptor;
        }

        public virtual void Publish<T>(T message) where T : class
        {
            try
            {
                // The returned task is not awaited; exceptions thrown synchronously reach this
                // catch, and a task that fails later is logged when it does.
                bus.PublishAsync(message).ContinueWith(task => Tracker.Exception(task.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
            }
            catch (Exception ex)
            {
                Tracker.Exception(ex);
            }
        }
        /// <summary>
        /// Needs a non-null subscriptor returned by Subscribe, and empties the queue behind that
        /// subscription.
        /// </summary>
        public void Purge(DistributedEventBusSubscriptor subscriptor)
        {
            bus.Advanced.QueuePurge(subscriptor.GetQueue());
        }
        public void Dispose()
        {
            bus.Dispose();
        }
    }
}
