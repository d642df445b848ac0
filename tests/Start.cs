using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using VelneLio.Droid;

namespace MILEVIA.Tests
{
    /// <summary>
    /// Runs the start, Program.Main, as a user does: lines typed on its standard input, its
    /// standard output read back line by line.
    /// </summary>
    internal sealed class Start
    {
        private readonly AnonymousPipeServerStream input = new AnonymousPipeServerStream(PipeDirection.Out);
        private readonly StreamWriter typing;
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter synchronizedOutput;
        private readonly TextWriter originalOut = Console.Out;
        private readonly TextReader originalIn = Console.In;
        private readonly Task run;

        public Start()
        {
            synchronizedOutput = TextWriter.Synchronized(output);
            Console.SetOut(synchronizedOutput);
            Console.SetIn(new StreamReader(new AnonymousPipeClientStream(PipeDirection.In, input.ClientSafePipeHandle)));
            typing = new StreamWriter(input) { AutoFlush = true };
            run = Task.Run(Program.Main);
        }

        public void Type(string line)
        {
            typing.WriteLine(line);
        }

        public string[] Lines
        {
            get
            {
                // The synchronized writer locks on itself.
                lock (synchronizedOutput) return output.ToString().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
            }
        }

        /// <summary>
        /// The first line that holds every one of these texts, or null when none comes in time.
        /// </summary>
        public async Task<string> WaitFor(int seconds, params string[] texts)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); ; await Task.Delay(20))
            {
                var line = Lines.FirstOrDefault(l => texts.All(l.Contains));
                if (line != null || DateTime.Now > end) return line;
            }
        }

        /// <summary>
        /// Ends the input, which ends the start.
        /// </summary>
        public async Task End()
        {
            typing.Dispose();
            await run;
            Console.SetOut(originalOut);
            Console.SetIn(originalIn);
        }
    }
}
