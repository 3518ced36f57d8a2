/*
 * Each test runs ZPG2Rotacniteleso.exe as a child process on a profile file written to a temporary
 * path. It then watches the child's console lines and the "_out.txt" file written beside that
 * input. A finally block kills the child, because the program keeps rendering until its window
 * closes. The first test expects an empty profile to be read without producing any output file;
 * the second checks the counts, neighbour links and rotated positions written for a three-point
 * profile.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
	public class ProgramTests
	{
		static Process Start(string input)
		{
			ProcessStartInfo start = new ProcessStartInfo("mono",
				"\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZPG2Rotacniteleso.exe") + "\" \"" + input + "\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			// The child runs under the C locale whatever locale the test machine uses.
			start.EnvironmentVariables["LANG"] = "C";
			return Process.Start(start);
		}

		[Fact]
		public void StartedOnAProfileOfNoPoints_KeepsItsWindowAndWritesNoOutput()
		{
			string input = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
			File.WriteAllText(input, "test profile 0");
			Process program = Start(input);
			bool loaded = false;
			program.OutputDataReceived += (s, e) => { if (e.Data == "---NACTENE BODY (0)---") loaded = true; };
			program.BeginOutputReadLine();
			try
			{
				// Polls every 100 ms for at most 60 s, stopping early once the load line has
				// appeared or the child has exited.
				for (int i = 0; i < 600 && !loaded && !program.HasExited; i++) Thread.Sleep(100);
				Assert.True(loaded);
				// False means the child is still running two seconds later, so a profile without
				// points does not end the program.
				Assert.False(program.WaitForExit(2000));
			}
			finally
			{
				if (!program.HasExited) program.Kill();
			}
			Assert.False(File.Exists(input + "_out.txt"));
		}

		[Fact]
		public void StartedOnAProfile_ListsItsPointsAndWritesTheTrianglesAndPointsOfTheSolid()
		{
			float[,] profile = { { 1f, -0.5f }, { 0.5f, 0f }, { 0.25f, 0.5f } };
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			string input = Path.Combine(dir, "profile.txt");
			File.WriteAllText(input, "test profile 3 1 -0.5 0.5 0 0.25 0.5");

			Process program = Start(input);
			string[] lines = new string[0];
			try
			{
				// The output is written before the render loop, which runs until the process ends.
				for (int i = 0; i < 600 && lines.Length < 1 + 80 + 1 + 60 && !program.HasExited; i++)
				{
					Thread.Sleep(100);
					if (File.Exists(input + "_out.txt")) lines = File.ReadAllLines(input + "_out.txt");
				}
			}
			finally
			{
				if (!program.HasExited) program.Kill();
			}
			string console = program.StandardOutput.ReadToEnd();
			Assert.Contains("---NACTENE BODY (3)---", console);
			Assert.Contains("0[1; -0.5]", console);
			Assert.Contains("2[0.25; 0.5]", console);

			// Three profile points make three rows of 20, which is 60 points; the two bands
			// between the rows give 40 quads of two triangles each, which is 80 triangles, plus
			// one count line before each list.
			Assert.Equal(1 + 80 + 1 + 60, lines.Length);
			Assert.Equal("80", lines[0]);
			int[][] triangles = lines.Skip(1).Take(80).Select(l => l.Split(' ').Select(Int32.Parse).ToArray()).ToArray();
			Assert.All(triangles, t => Assert.Equal(6, t.Length));
			// The last quad of a circle wraps back to its first point.
			Assert.Equal(new[] { 19, 0, 39 }, triangles[38].Skip(3));
			Assert.Equal(new[] { 39, 0, 20 }, triangles[39].Skip(3));
			// Neighbours across rows: none below the first row nor above the last.
			for (int i = 0; i < 40; i += 2) Assert.Equal(-1, triangles[i][1]);
			for (int i = 41; i < 80; i += 2) Assert.Equal(-1, triangles[i][1]);
			Assert.Equal(1, triangles[40][1]);
			Assert.Equal(78, triangles[39][1]);

			Assert.Equal("60", lines[81]);
			for (int i = 0; i < 60; i++)
			{
				float[] p = lines[82 + i].Split(' ').Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
				// Point i lies in row i / 20: its height equals that profile point's second value,
				// and its distance from the y axis equals the first, to four decimals.
				Assert.Equal(profile[i / 20, 1], p[1], 4);
				Assert.Equal(profile[i / 20, 0], Math.Sqrt(p[0] * p[0] + p[2] * p[2]), 4);
			}
		}
	}
}
