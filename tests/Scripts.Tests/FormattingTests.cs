using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Scripts.Tests.Rules
{
	public class FormattingTests : RuleTestBase
	{
		[Fact]
		public void TrialRow_LeavesMinusOneIntsBlank_AndRoundsTimesToMilliseconds()
		{
			var row = new TrialDataEvent(trialInBlock: 2, block: -1, trialCumulative: 7, stimulus: 3, response: -1,
				beginTime: 1.23456f, beginTimeClose: 1.5f, endTime: 2f, endTimeClose: 2.125f);

			// Cumulative, in block, (block), stimulus, (response), begin, begin close, begin error,
			// end, end close, end error, span, span error = |0.26544| + |0.125|; every cell closed by the delimiter.
			const string cells = "7|2||3||1.235|1.5|0.265|2|2.125|0.125|0.765|0.39|";
			Assert.Equal(cells.Replace('|', '\t'), row.GetValuesString());
			Assert.Equal(cells.Replace('|', ';'), row.GetValuesString(";"));
		}

		[Fact]
		public void NBackRow_NamesEventAndAccuracy_AndMarksOnlyTargets()
		{
			var target = new NBackDataEvent(NBackDataEvent.EventType.Response, 1, 0, 1, NBackProtocol.ResponseAccuracy.Correct, true, 2, 0, 1, 1, 1.5f, 1.5f);
			var other = new NBackDataEvent(NBackDataEvent.EventType.Stimulus, 1, 0, 1, NBackProtocol.ResponseAccuracy.Null, false, 2, -1, 1, 1, 1.5f, 1.5f);

			Assert.StartsWith("Response\tCorrect\tTarget\t1\t1\t0\t2\t0\t1\t", target.GetValuesString());
			Assert.StartsWith("Stimulus\tNull\t\t1\t1\t0\t2\t\t1\t", other.GetValuesString());
		}

		[Fact]
		public void StopTaskRow_LeavesNullAccuracyAndInhibitionBlank()
		{
			var stop = new StopTaskDataEvent(StopTaskDataEvent.EventType.Stop, 0, 0, 0, beginTime: 1, beginTimeClose: 1, endTime: 1.25f, endTimeClose: 1.25f);
			var response = new StopTaskDataEvent(StopTaskDataEvent.EventType.Response, 0, 0, 0,
				StopTaskProtocol.ResponseAccuracy.Incorrect, StopTaskProtocol.ResponseInhibition.FailedToInhibit, 1, 0, 1, 1, 1.5f, 1.5f);

			Assert.StartsWith("Stop\t\t\t0\t0\t0\t\t\t1\t", stop.GetValuesString());
			Assert.StartsWith("Response\tIncorrect\tFailedToInhibit\t0\t0\t0\t1\t0\t1\t", response.GetValuesString());
		}

		[Fact]
		public void SToMs_TruncatesTowardZero()
		{
			Assert.Equal(1234, 1.2345f.sToMs());
			Assert.Equal(-1, (-0.0019f).sToMs());
		}

		[Fact]
		public void Statistics_SpreadIsPopulationOverAWholeList_SampleFromAStartIndex_AndZeroForNoValues()
		{
			var values = new List<double> { 2, 4, 4, 4, 5, 5, 7, 9 };

			Assert.Equal(5, values.Mean());
			Assert.Equal(4, values.Variance());
			Assert.Equal(5, values.Variance(mean: 4));   // 40 / 8
			Assert.Equal(2, values.StandardDeviation());
			// From index 1: 4 4 4 5 5 7 9, mean 38/7, squared deviations 21.714 over 6.
			Assert.Equal(38.0 / 7, values.Mean(start: 1, end: 8), 12);
			Assert.Equal(1.9023794624, values.StandardDeviation(start: 1, end: 8), 9);
			Assert.Equal(2f, values.Select(v => (float)v).ToList().StandardDeviation());
			Assert.Equal(5f, values.Select(v => (float)v).ToList().Mean());
			Assert.Equal(0, new List<double>().Mean());
			Assert.Equal(0, new List<double>().StandardDeviation());
		}

		[Fact]
		public void Shuffle_KeepsItemsBeforeTheStartIndex_AndLetsEveryLaterItemReachEveryLaterPlace()
		{
			var reached = new HashSet<(int place, int item)>();
			for (int round = 0; round < 300; round++)
			{
				var list = Enumerable.Range(0, 10).ToList();
				Utils.Shuffle(list, 3);

				Assert.Equal(new[] { 0, 1, 2 }, list.Take(3));
				Assert.Equal(Enumerable.Range(3, 7), list.Skip(3).OrderBy(i => i));
				for (int place = 3; place < 10; place++) reached.Add((place, list[place]));
			}
			Assert.Equal(49, reached.Count);
		}

		[Fact]
		public void Shuffle_WithAStartIndexOutsideTheList_LeavesItAsItIs_AndLogsAnError()
		{
			var list = new List<int> { 1, 2, 3 };
			Utils.Shuffle(list, 3);
			Utils.Shuffle(list, -1);

			Assert.Equal(new[] { 1, 2, 3 }, list);
			Assert.Equal(2, Logged("Error").Count(m => m.StartsWith("Cannot Utils.Shuffle() list of 3 starting at index")));
		}

		[Fact]
		public void Chunkate_RoundsTowardZeroToAWholeNumberOfChunks()
		{
			Assert.Equal((15, -5), (Utils.Chunkate(17, 5), Utils.Chunkate(-7, 5)));
			Assert.Equal((6f, -6f), (Utils.Chunkate(7.5f, 2f), Utils.Chunkate(-7.5f, 2f)));
		}
	}
}
