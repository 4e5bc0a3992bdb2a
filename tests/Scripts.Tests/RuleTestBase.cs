using System;
using System.Diagnostics;
using Xunit;

namespace Scripts.Tests.Rules
{
	/// <summary>
	/// Rule tests on the shared test folder: nobody is signed in, so protocols never reach WebTools.
	/// </summary>
	public abstract class RuleTestBase : TestFolder
	{
		/// <summary>Ticks Update() as fast as it goes, calling afterUpdate after each tick, until done.</summary>
		protected static void Run(AbstractProtocol protocol, Func<bool> done, Action afterUpdate = null)
		{
			var watch = Stopwatch.StartNew();
			while (!done())
			{
				Assert.True(watch.Elapsed.TotalSeconds < 5, "the protocol did not get there within 5 s");
				protocol.Update();
				afterUpdate?.Invoke();
			}
		}
	}
}
