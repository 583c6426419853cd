/*
 * A static logger that drops messages below a shared threshold and prints the rest to the Unity
 * console, wrapped in a rich-text colour for each level.
 */
using UnityEngine;

namespace NordeRen
{
	public class GameLogger
	{
		public enum LogLevel
		{
			VERBOSE,
			DEBUG,
			WARNING,
			ERROR
		}
		
		public static LogLevel currentLogLevel = LogLevel.ERROR;
		
		public static void Log (string message, LogLevel level = LogLevel.VERBOSE)
		{
			// Severity follows enum order, so with the default ERROR threshold only errors print.
			if (level < currentLogLevel) {
				return;
			}

			switch (level) {
				case LogLevel.VERBOSE:
					Debug.Log("<Color=Green><a>"+message+"</a></Color>");
					break;
				case LogLevel.DEBUG:
					Debug.Log("<Color=White><a>"+message+"</a></Color>");
					break;
				case LogLevel.WARNING:
					Debug.LogWarning("<Color=Yellow><a>"+message+"</a></Color>");
					break;
				case LogLevel.ERROR:
					Debug.LogError("<Color=Red><a>"+message+"</a></Color>");
					break;
			}
		}
	}
}
