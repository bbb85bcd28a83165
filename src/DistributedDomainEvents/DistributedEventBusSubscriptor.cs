/*
 * Holds one EasyNetQ subscription so its queue can be purged and the subscription ended by
 * disposing it.
 */
using EasyNetQ;
using EasyNetQ.Topology;
using System;

namespace Infrastructure.Core.DistributedDomainEvents
{
    public class DistributedEventBusSubscriptor : IDisposable
    {
        private readonly ISubscriptionResult subscription;

        public DistributedEventBusSubscriptor(ISubscriptionResult subscription)
        {
            this.subscription = subscription;
        }
        /// <summary>
        /// Supplies DistributedEventBus.Purge with the queue behind this subscription.
        /// </summary>
        public IQueue GetQueue()
        {
            return subscription.Queue;
        }
        public void Dispose()
        {
            subscription.Dispose();
        }
    }
}
