/*
 * Tests the state machine and the roulette wheel through their public calls only. A logging state
 * records each enter and exit, so the order of transitions can be checked against one expected
 * list. The wheel is spun many times and its picks are counted against the slice weights.
 */
using System;
using System.Collections.Generic;
using Jalromex.AI;
using Xunit;

namespace Tests
{
    public class AITests
    {
        /// <summary>
        /// A minimal state whose Update returns whatever Next holds, so the test steers transitions
        /// from outside. Its HandleEvent answers only "go", with "idle", and gives an empty name
        /// for any other event.
        /// </summary>
        class LoggingState : FiniteState
        {
            List<string> mLog;
            public string Next;

            public LoggingState(string name, List<string> log) : base(name)
            {
                mLog = log;
                // Starting with its own name makes Update ask to stay in the current state until
                // the test changes Next.
                Next = name;
            }

            public override void onEnter() { mLog.Add("enter " + Name); }
            public override void onExit() { mLog.Add("exit " + Name); }
            public override string Update(float TimeInterval) { return Next; }
            public override string HandleEvent(string eventName) { return eventName == "go" ? "idle" : ""; }
        }

        [Fact]
        public void StateMachineMovesToTheStateNamedByUpdateOrEvent()
        {
            List<string> log = new List<string>();
            LoggingState idle = new LoggingState("idle", log);
            LoggingState move = new LoggingState("move", log);
            FiniteStateMachine fsm = new FiniteStateMachine();
            fsm.AddState(idle);
            fsm.AddState(move);

            fsm.Reset("idle");
            // Update returns "idle", the state already current, so the expected log has no exit
            // and re-enter at this point.
            fsm.Update(0.1f);
            idle.Next = "move";
            fsm.Update(0.1f);
            Assert.Equal("move", fsm.GetCurrentStateName());

            // HandleEvent gives "" for "noise", and the machine is expected to stay in "move".
            fsm.Event("noise");
            Assert.Equal("move", fsm.GetCurrentStateName());
            fsm.Event("go");
            Assert.Equal("idle", fsm.GetCurrentStateName());

            Assert.Equal(new[] { "enter idle", "exit idle", "enter move", "exit move", "enter idle" }, log);
        }

        [Fact]
        public void StateMachineThrowsOnAnUnknownState()
        {
            FiniteStateMachine fsm = new FiniteStateMachine();
            fsm.AddState(new LoggingState("idle", new List<string>()));

            // Only "idle" was added, so a transition to a name never added is expected to throw.
            Assert.Throws<NullFSMStateException>(() => fsm.Transition("nowhere"));
        }

        [Fact]
        public void RouletteWheelPicksSlicesInProportionToTheirWeights()
        {
            RouletteWheel wheel = new RouletteWheel();
            wheel.AddSlice("never", 0f);
            wheel.AddSlice("one", 1f);
            wheel.AddSlice("three", 3f);

            Dictionary<string, int> counts = new Dictionary<string, int> { { "never", 0 }, { "one", 0 }, { "three", 0 } };
            // Weights 0, 1 and 3 sum to 4, so "three" should come up about 3/4 of the time, near
            // 3000 of 4000 spins. The 0.72 to 0.78 window is about four standard deviations either
            // side, since sqrt(0.75 × 0.25 / 4000) ≈ 0.0068, so chance alone seldom fails it.
            for (int i = 0; i < 4000; i++)
                counts[wheel.Spin()]++;

            // A slice with zero weight must never be picked.
            Assert.Equal(0, counts["never"]);
            Assert.InRange(counts["three"] / 4000.0, 0.72, 0.78);
        }

        [Fact]
        public void RouletteWheelWithoutSlicesGivesTheBlankName()
        {
            // An empty wheel is expected to give the blank name rather than throw.
            Assert.Equal(RouletteSlice.mBlankName, new RouletteWheel().Spin());
        }
    }
}
