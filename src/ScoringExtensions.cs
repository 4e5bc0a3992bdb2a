/*
 * Extension methods that turn Stopwatch time into seconds and seconds into milliseconds. They also
 * compute mean, variance and standard deviation over a List<double>. The List<float> versions
 * widen to double, run the double code and narrow the result back to float.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

public static class ScoringExtensions
{
	#region stopwatch:Methods

	// stopwatch:ElpasedSeconds(1)
	public static float ElapsedSeconds( this Stopwatch value )
	{
		return (float) value .Elapsed.TotalSeconds;
	}

	// stopwatch:sToMs(1)
	public static int sToMs( this float value )
	{
		// Truncates toward zero, so 1.2345f gives 1234.
		return (int)(value * 1000.0f);
	}

	#endregion stopwatch:Methods



	#region statistics:Stastical Methods (used primarily in ProsperS2 class)

	// statistics:Mean(1)
	public static double Mean( this List<double> values ) { return values.Count == 0f ? 0f : values.Mean( start: 0, end: values.Count ); }

	public static double Mean( this List<double> values, int start, int end )
	{
		double answer = 0f;

		for (int i = start; i < end; i++)
		{ answer += values [i]; }

		// Divides by the size of the half-open range from start to end; an empty range gives 0/0,
		// which is NaN for doubles.
		return answer / (end - start);
	}

	// statistics:Variance(1)
	public static double Variance( this List<double> values ) { return values.Variance( mean: values.Mean(), start: 0, end: values.Count ); }

	public static double Variance( this List<double> values, double mean ) { return values.Variance( mean: mean, start: 0, end: values.Count ); }

	public static double Variance( this List<double> values, double mean, int start, int end )
	{
		double 		answer 		= 0f;

		for( int i = start; i < end; i++ )
		{ answer += System.Math.Pow( values[i] - mean, 2 ); }

		// Example: values 2, 4, 6 over the whole list have mean 4 and squared deviations summing
		// to 8, so dividing by 3 gives about 2.67. With start 1 and end 3, the range covers 4 and
		// 6, the mean is 5, the sum is 2 and the divisor is 1, giving 2.
		int 		divisor = end - start;

		if( start > 0 ) 								// this assumes that when "start" is greater than 0 that the variance will only be calculated from this sampling
			--divisor;

		return answer / divisor;
	}

	// statistics:Standard deviation(1)
	public static double StandardDeviation( this List<double> values ) { return values.Count == 0f ? 0f : values.StandardDeviation( start: 0, end: values.Count ); }

	public static double StandardDeviation( this List<double> values, int start, int end )
	{
		// The mean is taken over the same range so the variance is centred correctly, and
		// Variance's rule for start above zero applies here too.
		double 		mean 		= 	values.Mean( 		start: start, end: end );
		double 		variance 	= 	values.Variance( 	start: start, end: end, mean: mean );

		return 		System.Math.Sqrt( variance );
	}

	// statistics:Mean(1) for floats
	public static float Mean( this List<float> values )
	{
		// Widened to double so the sums are accumulated at double precision.
		List<double> 	dValues	= values.ConvertAll(x => (double)x);

		return (float)	dValues.Mean();
	}

	// statistics:Variance(1) for floats
	public static float Variance( this List<float> values )
	{
		List<double> 	dValues = values.ConvertAll(x => (double)x);

		return (float) 	dValues.Variance();
	}

	// statistics:Standard deviation(1) for floats
	public static float StandardDeviation( this List<float> values )
	{
		List<double> 	dValues = values.ConvertAll(x => (double)x);

		return (float)	dValues.StandardDeviation();
	}

	#endregion statistics:Stastical Methods (used primarily in ProsperS2 class)
}
