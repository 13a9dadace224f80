/*
 * Drives a new extension through its request listener as the server would: each test builds
 * command groups, hands them over with Send and checks the values and results written back into
 * each command. Answers that follow the clock are compared with a one-second tolerance, and
 * InitAndWaitForTick polls until the timer's answer is current before the time checks.
 */
using System;
using System.Threading;
using TcHmiSrv.Core;
using TcHmiSrv.Core.General;
using TcHmiSrv.Core.Listeners;
using TcHmiSrv.Core.Listeners.RequestListenerEventArgs;
using TcHmiSrv.Core.Tools.Management;
using Xunit;

namespace ServerExtensionReadWrite.Tests
{
    /// <summary>
    /// Hands requests to a new extension's listener as the server does. The tests of one class run
    /// one at a time, so the listener created last is this test's own.
    /// </summary>
    public class ServerExtensionReadWriteTests
    {
        private readonly ServerExtensionReadWrite extension = new ServerExtensionReadWrite();
        /// <summary>
        /// Field initializers run in order, so LastCreated is read only after the extension has
        /// been constructed.
        /// </summary>
        private readonly RequestListener listener = RequestListener.LastCreated;

        private CommandGroup Send(params Command[] commands)
        {
            var group = new CommandGroup();
            group.AddRange(commands);
            // HandleRequest runs the handlers synchronously, so the returned group already holds
            // their answers.
            listener.HandleRequest(new OnRequestEventArgs(group));
            return group;
        }

        /// <summary>
        /// Inits the extension and waits for the timer's first tick, which the test host may delay.
        /// </summary>
        private void InitAndWaitForTick()
        {
            extension.Init();
            var deadline = DateTime.Now.AddSeconds(10);
            // The loop ends when the answer matches the current second or after ten seconds; on
            // timeout it returns without failing, leaving the check to the test.
            while (!IsCurrentSecond(long.Parse((string)Send(new Command { Mapping = "ReadValueString" })[0].ReadValue)) && DateTime.Now < deadline)
            {
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The timer ticks every 500 ms, so the answer may lag the clock by a second.
        /// </summary>
        private static bool IsCurrentSecond(long second)
        {
            // Adding 60 keeps the dividend non-negative across the minute wrap: at second 0 an
            // answer of 59 gives 1 and passes, while 58 gives 2 and fails.
            return (DateTime.Now.Second - second + 60) % 60 <= 1;
        }

        [Fact]
        public void RequestsAreAnsweredOnlyAfterInit()
        {
            // Before Init the command is left unanswered, so ReadValue stays null.
            Assert.Null(Send(new Command { Mapping = "ReadValueString" })[0].ReadValue);
            Assert.Equal(ErrorValue.HMI_E_NO_ERROR, extension.Init());
            Assert.IsType<string>(Send(new Command { Mapping = "ReadValueString" })[0].ReadValue);
        }

        [Fact]
        public void ReadValueStringAnswersTheSecondAsTextOr7777WhenSet()
        {
            InitAndWaitForTick();
            var group = Send(new Command { Mapping = "ReadValueString" }, new Command { Mapping = "ReadValueString", IsSet = true });
            Assert.True(IsCurrentSecond(long.Parse(Assert.IsType<string>(group[0].ReadValue))));
            Assert.Equal(7777, group[1].ReadValue);
        }

        [Fact]
        public void WriteValueIntAnswers7777OnlyWhenAValueIsWritten()
        {
            InitAndWaitForTick();
            var group = Send(
                new Command { Mapping = "WriteValueInt" },
                new Command { Mapping = "WriteValueInt", IsSet = true, WriteValue = 5 },
                new Command { Mapping = "WriteValueInt", IsSet = true });
            // Only a set with a write value answers 7777; a read, or a set without a value,
            // answers the second as a long.
            Assert.True(IsCurrentSecond(Assert.IsType<long>(group[0].ReadValue)));
            Assert.Equal(7777, group[1].ReadValue);
            Assert.True(IsCurrentSecond(Assert.IsType<long>(group[2].ReadValue)));
        }

        [Fact]
        public void UnknownMappingFailsAloneWhileTheOthersAreAnswered()
        {
            extension.Init();
            var group = Send(new Command { Mapping = "Nope" }, new Command { Mapping = "WriteValueInt" });
            // A failing command does not change the group's Result; the failure is reported only
            // in that command's ExtensionResult and ResultString.
            Assert.Equal(0u, group.Result);
            Assert.Equal(1u, group[0].ExtensionResult);
            Assert.Equal("Unknown command 'Nope' not handled.", group[0].ResultString);
            Assert.Equal(0u, group[1].ExtensionResult);
            Assert.IsType<long>(group[1].ReadValue);
        }

        [Fact]
        public void MissingCommandGroupThrowsTcHmiException()
        {
            extension.Init();
            // The stub listener lets handler exceptions reach the caller, so the exception thrown
            // for a null group surfaces here.
            var ex = Assert.Throws<TcHmiException>(() => listener.HandleRequest(new OnRequestEventArgs(null)));
            Assert.Equal(ErrorValue.HMI_E_SERVER_EXTENSION_SPECIFIC, ex.ErrorValue);
        }
    }
}
