using System;
using System.Threading;
using Telvatec.Syretia.CrossCutting.Common;
using Telvatec.Syretia.Data.DatabaseContext.Contract;
using Xunit;

namespace Telvatec.Syretia.Tests
{
    public class EventAggregatorTests
    {
        [Fact]
        public void SubscriberThatIsLetGoStopsReceiving()
        {
            using var program = new ProgramUnderTest();
            var aggregator = program.Get<IEventAggregator>();
            // Made on a thread that has ended, so no running stack still points to it.
            var thread = new Thread(() => aggregator.SubscribeEvent(new Listener()));
            thread.Start();
            thread.Join();
            GC.Collect();

            aggregator.PublishEvent(new HasUnsavedChangesEvent());

            Assert.Equal(0, Listener.Received);
        }

        private class Listener : ISubscriber<HasUnsavedChangesEvent>
        {
            public static int Received;

            public void OnEventHandler(HasUnsavedChangesEvent e) => Received++;
        }
    }
}
