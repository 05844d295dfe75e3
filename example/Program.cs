using System;
using System.Collections.Generic;

namespace Example
{
    /// <summary>
    /// The start: `dotnet run --project example -- SCENE ARGS… [--seed N]`. One scene per run, reached the
    /// way a player reaches it.
    /// </summary>
    public static class Program
    {
        static readonly Dictionary<string, Func<Host, string[], int>> scenes = new Dictionary<string, Func<Host, string[], int>>
        {
            { "clinic", ClinicScene.Run },
            { "gym", GymScene.Run },
            { "contest", ResultsScene.RunContest },
            { "final", ResultsScene.RunFinal },
            { "replay", ReplayScene.Run },
        };

        const string Usage =
            "usage: dotnet run --project example -- SCENE ARGS... [--seed N]\n" +
            "  clinic STEP...            STEP: a tool (Spray Cotton IceBag Perspective Injector Pill Thermometer Stethoscope),\n" +
            "                            away:TOOL, up, down, back\n" +
            "  gym GRADE STEP... [--visit N]   GRADE: easy medium hard back; STEP: perfect good miss pause play home back apppause\n" +
            "  contest SHOWS STYLE FITNESS FLOOR [FANS]\n" +
            "  final STYLE FITNESS FLOOR [FANS] [skip|back]\n" +
            "  replay RECORD.json [popup] [pause-at SECONDS] [return-at SECONDS]";

        public static int Main(string[] args)
        {
            int seed = 1;
            List<string> rest = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--seed" && i + 1 < args.Length && int.TryParse(args[i + 1], out int s))
                {
                    seed = s;
                    i++;
                }
                else
                {
                    rest.Add(args[i]);
                }
            }

            if (rest.Count == 0 || !scenes.TryGetValue(rest[0], out Func<Host, string[], int> run))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            Host host = new Host(Console.Out, seed);
            int code = run(host, rest.GetRange(1, rest.Count - 1).ToArray());
            if (code == 2)
                Console.Error.WriteLine(Usage);
            return code;
        }
    }
}
