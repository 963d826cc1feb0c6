/*
 * Declares the sample types that the panel tests search, analyze and export. The set covers an
 * interface, enums, a class with a nested builder, static helpers, a struct, a generic class, a
 * delegate and an attribute applied to its own declaration. The tests look up Circle by name and
 * expect its XML summary to appear in exported source. The types share no state except Circle's
 * instance counter and Calculator's locked counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Sample
{
	/// <summary>A shape with an area.</summary>
	public interface IShape
	{
		/// <summary>The area of the shape.</summary>
		double Area { get; }
	}

	/// <summary>
	/// Values follow on from the last explicit one: Red is 0, Green is 5, Blue is 6.
	/// </summary>
	public enum Color
	{
		Red,
		Green = 5,
		Blue
	}

	[Flags]
	public enum Sides
	{
		None = 0,
		Left = 1,
		Right = 2,
		/// <summary>
		/// Both equals Left | Right (1 | 2).
		/// </summary>
		Both = 3
	}

	/// <summary>A circle.</summary>
	[Serializable]
	public class Circle : IShape
	{
		public const int Precision = 3;

		/// <summary>
		/// Counts every Circle constructed, across all instances. Only the constructor changes it.
		/// </summary>
		private static int count;

		private readonly double radius;

		/// <summary>Makes a circle with the given radius.</summary>
		/// <param name="radius">The radius.</param>
		public Circle(double radius)
		{
			this.radius = radius;
			count++;
		}

		public event EventHandler Changed;

		public double Area
		{
			get { return Math.PI * this.radius * this.radius; }
		}

		public string Name { get; set; }

		public static int Count
		{
			get { return count; }
		}

		/// <summary>Raises <see cref="Changed"/>.</summary>
		/// <seealso cref="Area"/>
		/// <seealso cref="Precision"/>
		/// <seealso cref="Builder.Build"/>
		/// <seealso cref="Calculator.First{T}(IList{T})"/>
		public void Touch()
		{
			// The delegate is copied before the null check so that an unsubscribe between the
			// check and the call cannot leave it null.
			EventHandler handler = this.Changed;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		public class Builder
		{
			public double Radius;

			public Circle Build()
			{
				return new Circle(this.Radius);
			}
		}
	}

	public static class Calculator
	{
		public static int Max(int a, int b)
		{
			// On a tie b is returned. Max(4, 4) gives 4 either way.
			if (a > b)
			{
				return a;
			}
			else
			{
				return b;
			}
		}

		public static int Sum(int[] values)
		{
			int total = 0;
			for (int i = 0; i < values.Length; i++)
			{
				total += values[i];
			}
			return total;
		}

		public static void Release()
		{
			bool taken = false;
			try
			{
			}
			finally
			{
				Console.WriteLine(taken);
			}
		}

		public static int CountDown(int n)
		{
			int steps = 0;
			// A zero or negative n skips the loop: CountDown(-3) returns 0, and CountDown(4)
			// returns 4.
			while (n > 0)
			{
				n--;
				steps++;
			}
			return steps;
		}

		public static int SumAll(List<int> values)
		{
			int total = 0;
			foreach (int value in values)
			{
				total += value;
			}
			return total;
		}

		public static string Describe(int value)
		{
			switch (value)
			{
				case 0:
					return "zero";
				case 1:
					return "one";
				case 2:
					return "two";
				default:
					return "many";
			}
		}

		public static int Parse(string text)
		{
			try
			{
				// Only FormatException maps to -1. "abc" gives -1, while an overflowing number's
				// OverflowException propagates. The finally prints "parsed" in every case.
				return int.Parse(text);
			}
			catch (FormatException)
			{
				return -1;
			}
			finally
			{
				Console.WriteLine("parsed");
			}
		}

		public static string ReadFirstLine(string path)
		{
			// The using disposes the reader after the first line is read. ReadLine returns null
			// for an empty file.
			using (StreamReader reader = new StreamReader(path))
			{
				return reader.ReadLine();
			}
		}

		private static readonly object gate = new object();

		private static int shared;

		public static void Increment()
		{
			// Every increment of shared takes the gate lock.
			lock (gate)
			{
				shared++;
			}
		}

		public static int[] Evens(int[] values)
		{
			return values.Where(x => x % 2 == 0).ToArray();
		}

		public static IEnumerable<int> Squares(int[] values)
		{
			// The query runs lazily, each time it is enumerated. For the values {-2, 3} it yields
			// 9.
			return from x in values where x > 0 select x * x;
		}

		public static T First<T>(IList<T> items) where T : class
		{
			// Returns null for an empty list; the class constraint allows that.
			return items.Count > 0 ? items[0] : null;
		}

		public static string Greet(string name)
		{
			return "Hello, " + name + "!";
		}

		public static int FirstNegative(int[] values)
		{
			int index = -1;
			for (int i = 0; i < values.Length; i++)
			{
				// Zeros are skipped. For {0, 3, -2} the result is 2, and with no negative value it
				// stays -1.
				if (values[i] == 0)
				{
					continue;
				}
				if (values[i] < 0)
				{
					index = i;
					break;
				}
			}
			return index;
		}

		public static int Digits(int n)
		{
			int count = 0;
			// The body runs at least once, so Digits(0) is 1. Digits(-120) goes -12, -1, 0 and
			// returns 3.
			do
			{
				n /= 10;
				count++;
			}
			while (n != 0);
			return count;
		}

		public static string Plural(int count)
		{
			return string.Concat(count.ToString(), count == 1 ? " item" : " items");
		}

		public static string Suffix(int count)
		{
			// string.Concat treats null as empty, so Suffix(2) gives "2" and Suffix(1) gives "1
			// item".
			return string.Concat(count.ToString(), count == 1 ? " item" : null);
		}

		public static string Sign(int x, bool verbose)
		{
			// "zero" needs both x == 0 and verbose. Sign(5, false) gives "other".
			return x > 0 && verbose ? "positive" : (x < 0 || !verbose ? "other" : "zero");
		}
	}

	public struct Point
	{
		public int X;

		public int Y;

		public Point(int x, int y)
		{
			this.X = x;
			this.Y = y;
		}

		public override string ToString()
		{
			return string.Format("({0}, {1})", this.X, this.Y);
		}
	}

	public class Box<T>
	{
		private T value;

		public T Value
		{
			get { return this.value; }
			set { this.value = value; }
		}

		public TResult Map<TResult>(Func<T, TResult> map)
		{
			return map(this.value);
		}
	}

	public class Shelf
	{
		protected internal int Count;

		protected internal class Slot
		{
		}

		private protected void Stock()
		{
		}
	}

	public delegate int Operation(int left, int right);

	/// <summary>
	/// The attribute is applied to its own declaration: the positional arguments fill the
	/// constructor, and Tag is set as a named field.
	/// </summary>
	[Note("self", typeof(Point), new int[] { 1, 2 }, Color.Blue, Tag = 3)]
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class NoteAttribute : Attribute
	{
		public NoteAttribute(string text, Type type, int[] values, Color color)
		{
		}

		public object Tag;
	}
}
