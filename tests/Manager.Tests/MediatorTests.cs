/*
 * Checks that Publish reaches each subscriber of its topic in subscription order and that a topic
 * with no subscribers is ignored.
 */
using System.Collections.Generic;
using Manager.Operations;
using Xunit;

namespace Manager.Tests
{
    public class MediatorTests
    {
        [Fact]
        public void PublishReachesEverySubscriberOfItsTopicOnly()
        {
            List<object> received = new List<object>();
            // The subscriber table is static and outlives the test, hence class-prefixed topics.
            Mediator.Subscribe("MediatorTests.Topic", payload => received.Add("first " + payload));
            Mediator.Subscribe("MediatorTests.Topic", payload => received.Add("second " + payload));

            Mediator.Publish("MediatorTests.Topic", "payload");
            Mediator.Publish("MediatorTests.Nobody", "ignored");

            Assert.Equal(new object[] { "first payload", "second payload" }, received);
        }
    }
}
