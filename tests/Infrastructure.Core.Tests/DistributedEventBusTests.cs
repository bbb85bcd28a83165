/*
 * Tests DistributedEventBus against the broker named by the EventBus app setting. Each test
 * instance gets a fresh subscription id, so queues from other runs cannot deliver stale messages,
 * and the bus is disposed after each test. Wait bounds how long a delivery may take, and Quiet is
 * how long to watch for a message that must not arrive.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using Infrastructure.Core.DistributedDomainEvents;
using Xunit;

namespace Infrastructure.Core.Tests
{
    public class VehicleSold
    {
        public string Plate { get; set; }
    }

    public class DistributedEventBusTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private static readonly TimeSpan Quiet = TimeSpan.FromSeconds(1);
        private readonly DistributedEventBus bus = new DistributedEventBus(ConfigurationManager.AppSettings["EventBus"]);
        private readonly string subscriptionId = Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            bus.Dispose();
        }

        [Fact]
        public void APublishedMessageReachesEachSubscriptionOfItsType()
        {
            var first = new BlockingCollection<VehicleSold>();
            var second = new BlockingCollection<VehicleSold>();
            // Two subscription ids on one message type each get their own copy of a published
            // message.
            using (bus.Subscribe<VehicleSold>(subscriptionId, first.Add))
            using (bus.Subscribe<VehicleSold>(subscriptionId + "-other", second.Add))
            {
                bus.Publish(new VehicleSold { Plate = "1234ABC" });

                VehicleSold received;
                Assert.True(first.TryTake(out received, Wait));
                Assert.Equal("1234ABC", received.Plate);
                Assert.True(second.TryTake(out received, Wait));
                // The first subscription got exactly one copy.
                Assert.False(first.TryTake(out received, Quiet));
            }
        }

        [Fact]
        public void DisposingTheSubscriptorEndsTheSubscriptionAndPurgeEmptiesItsQueue()
        {
            var received = new BlockingCollection<VehicleSold>();
            var subscriptor = bus.Subscribe<VehicleSold>(subscriptionId, received.Add);
            // Disposing stops delivery, but the published message below still waits in the
            // subscription's queue.
            subscriptor.Dispose();

            bus.Publish(new VehicleSold { Plate = "waiting" });
            VehicleSold message;
            Assert.False(received.TryTake(out message, Quiet));
            // Purge empties that queue, so re-subscribing with the same id receives only messages
            // published afterwards.
            bus.Purge(subscriptor);

            using (bus.Subscribe<VehicleSold>(subscriptionId, received.Add))
            {
                Assert.False(received.TryTake(out message, Quiet));
                bus.Publish(new VehicleSold { Plate = "new" });
                Assert.True(received.TryTake(out message, Wait));
                Assert.Equal("new", message.Plate);
            }
        }

        [Fact]
        public void AFailedSubscriptionIsLoggedAndGivesNull()
        {
            using (var console = new ConsoleCapture())
            {
                // A 300-character id makes the subscription fail. The failure is logged with
                // "[Exception]" and the call gives null instead of throwing.
                Assert.Null(bus.Subscribe<VehicleSold>(new string('x', 300), message => { }));
                Assert.Contains("[Exception]", console.Text);
            }
        }
    }
}
