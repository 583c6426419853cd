// The start: does the host's part of the Loading scene, as Unity would, and steps frames until the program quits.
// Everything after that (connect, login, configs, bundles, the Main scene) is the project's own code.
using System;
using System.Globalization;
using UnityEngine;

namespace NordeRen.Example
{
    public static class Program
    {
        private const float FRAME = 1f / 30f;

        public static int Main(string[] args)
        {
            double seconds = double.MaxValue;
            int at = Array.IndexOf(args, "--seconds");
            if (at >= 0 && at + 1 < args.Length)
            {
                seconds = double.Parse(args[at + 1], CultureInfo.InvariantCulture);
            }

            GameLogger.currentLogLevel = GameLogger.LogLevel.VERBOSE;
            GameServer.StandInServer.Install();
            LoadingScene();

            for (double t = 0; t < seconds && !Application.quitRequested; t += FRAME)
            {
                EngineLoop.Step(FRAME);
            }
            return 0;
        }

        /// <summary>The Loading scene's one hand-placed object: NordeRen with its ConfigLoader and VAds, kept across loads.</summary>
        public static NordeRen LoadingScene()
        {
            GameObject go = new GameObject("NordeRen");
            go.SetActive(false);
            NordeRen nordeRen = go.AddComponent<NordeRen>();
            nordeRen.configLoader = go.AddComponent<ConfigLoader>();
            nordeRen.VAds = go.AddComponent<VAds>();
            go.SetActive(true);
            return nordeRen;
        }
    }
}
