/*
 * Checks the row text that trial data events produce and the statistics helpers on lists. Rows are
 * compared cell by cell: -1 ints become empty cells, times are rounded to three decimals, and
 * every cell, the last included, ends with the delimiter. Statistics use population variance and
 * give 0 on an empty list.
 */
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
			// block and response are -1, so their cells come out empty.
			var row = new TrialDataEvent(trialInBlock: 2, block: -1, trialCumulative: 7, stimulus: 3, response: -1,
				beginTime: 1.23456f, beginTimeClose: 1.5f, endTime: 2f, endTimeClose: 2.125f);

			// Cumulative, in block, (block), stimulus, (response), begin, begin close, begin error,
			// end, end close, end error, span, span error = |0.26544| + |0.125|; every cell closed by the delimiter.
			const string cells = "7|2||3||1.235|1.5|0.265|2|2.125|0.125|0.765|0.39|";
			// Without an argument the delimiter is a tab; with one, that string is used instead.
			Assert.Equal(cells.Replace('|', '\t'), row.GetValuesString());
			Assert.Equal(cells.Replace('|', ';'), row.GetValuesString(";"));
		}

		[Fact]
		public void NBackRow_NamesEventAndAccuracy_AndMarksOnlyTargets()
		{
			var target = new NBackDataEvent(NBackDataEvent.EventType.Response, 1, 0, 1, NBackProtocol.ResponseAccuracy.Correct, true, 2, 0, 1, 1, 1.5f, 1.5f);
			var other = new NBackDataEvent(NBackDataEvent.EventType.Stimulus, 1, 0, 1, NBackProtocol.ResponseAccuracy.Null, false, 2, -1, 1, 1, 1.5f, 1.5f);

			// Only an event flagged as a target gets "Target" in its third cell; others leave it
			// empty.
			Assert.StartsWith("Response\tCorrect\tTarget\t1\t1\t0\t2\t0\t1\t", target.GetValuesString());
			// The -1 in this row also comes out as an empty cell.
			Assert.StartsWith("Stimulus\tNull\t\t1\t1\t0\t2\t\t1\t", other.GetValuesString());
		}

		[Fact]
		public void StopTaskRow_LeavesNullAccuracyAndInhibitionBlank()
		{
			var stop = new StopTaskDataEvent(StopTaskDataEvent.EventType.Stop, 0, 0, 0, beginTime: 1, beginTimeClose: 1, endTime: 1.25f, endTimeClose: 1.25f);
			var response = new StopTaskDataEvent(StopTaskDataEvent.EventType.Response, 0, 0, 0,
				StopTaskProtocol.ResponseAccuracy.Incorrect, StopTaskProtocol.ResponseInhibition.FailedToInhibit, 1, 0, 1, 1, 1.5f, 1.5f);

			// A Stop event built without accuracy or inhibition leaves both cells empty, as well
			// as two time cells further on.
			Assert.StartsWith("Stop\t\t\t0\t0\t0\t\t\t1\t", stop.GetValuesString());
			Assert.StartsWith("Response\tIncorrect\tFailedToInhibit\t0\t0\t0\t1\t0\t1\t", response.GetValuesString());
		}

		[Fact]
		public void Statistics_SpreadIsPopulationOverAWholeList_AndZeroForNoValues()
		{
			var values = new List<double> { 2, 4, 4, 4, 5, 5, 7, 9 };

			// Mean 40 / 8 = 5; squared deviations sum to 32, so the variance is 32 / 8 = 4 and the
			// deviation is 2.
			Assert.Equal(5, values.Mean());
			Assert.Equal(4, values.Variance());
			// Against a given mean of 4 the squares are 4, 0, 0, 0, 1, 1, 9 and 25, making 40 / 8
			// = 5.
			Assert.Equal(5, values.Variance(mean: 4));   // 40 / 8
			Assert.Equal(2, values.StandardDeviation());
			Assert.Equal(2f, values.Select(v => (float)v).ToList().StandardDeviation());
			Assert.Equal(5f, values.Select(v => (float)v).ToList().Mean());
			// Empty lists give 0 for mean and deviation rather than dividing by zero.
			Assert.Equal(0, new List<double>().Mean());
			Assert.Equal(0, new List<double>().StandardDeviation());
		}
	}
}
