/*
 * Base node for app screens. It gives screen-edge coordinates derived from the view offset,
 * resolves the shared ScreenFit and CookingApp services, and wraps library and audio loading. Each
 * Require method loads a resource only when it is not already loaded. After loading, it queues a
 * matching unload or clear action in disposeActions, so a repeated request neither reloads nor
 * queues a second action.
 */
using System;
using System.Linq;
using TK421;
using Millipede.Core;
using Debug = System.Diagnostics.Debug;

namespace App1.Core
{
	public class CookingAppNode : AppNode
	{
		public CookingAppNode ()
		{
		}


		/// <summary>
		/// Equals FPS / FPSAnim (60 / 30) but is stored separately and is mutable, so changing
		/// either constant does not update it.
		/// </summary>
		public static double FPSAnimToFPS = 2;

		public const double FPS = 60;
		public const double FPSAnim = 30;


		/// <summary>
		/// Negating the view offset gives the content coordinate at each screen edge: with View.X =
		/// -100 and a 320-wide screen, ScreenLeft is 100 and ScreenRight is 420.
		/// </summary>
		public float ScreenLeft { get { return 0 - View.X; } }

		public float ScreenTop { get { return 0 - View.Y; } }

		public float ScreenRight { get { return 0 - View.X + graphicsEngine.Screen.Width; } }

		public float ScreenBottom { get { return 0 - View.Y + graphicsEngine.Screen.Height; } }

		/// <summary>
		/// Resolved from the container on every access rather than cached.
		/// </summary>
		public ScreenFit ScreenFit { get { return IoC.Resolve<ScreenFit> (); } }

		public CookingApp App { get { return IoC.Resolve<CookingApp> (); } }


		// A programmer-friendly way to see that async loading has begun
		public virtual void Prepare () {}

		// Is called when all resources have been loaded
		public virtual void Begin () {}

		// Broken out to a different method for use of console back override for debugging
		public virtual bool CanGoBack () { return true; }

		#region Resource loading API
		/// <summary>
		/// Returns the duration of the started voice. When Play returns null, it logs a warning and
		/// returns 0 so callers can still schedule on the result.
		/// </summary>
		public double PlaySFX (string sfxID, float volume = 1f, float pan = 0f)
		{
			var voice = audioEngine.Play (sfxID, volume, pan, false);
			if (voice != null)
				return voice.GetDuration ();
			else
				Logger.Warn ("Activity#PlaySFX", string.Format ("Possible invalid audio Id: {0}", sfxID));

			return 0;
		}

		public void RequireLibrary (string name, string prefix = "", bool binaryFormat = true)
		{
			// The file name combines the screen's asset suffix with the format: with suffix "_hd",
			// "kitchen" becomes "kitchen_hd_library.tk421" in binary form.
			var libraryName = name + graphicsEngine.Screen.DefaultAssetSuffix + (binaryFormat ? "_library.tk421" : "_library.json");
			if (graphicsEngine.LibraryManager.IsLibraryLoaded (libraryName))
			{
				var existingPrefix = graphicsEngine.LibraryManager.PrefixForLibrary (libraryName);
				// A null recorded prefix skips the check, and a matching prefix makes the call a
				// no-op, so only the first load queues an unload.
				if (existingPrefix != null && ! string.Equals (existingPrefix, prefix))
				{
					throw new Exception (string.Format("Library is already loaded with a different prefix, \"{0}\".", existingPrefix));
				}
			}
			else
			{
				graphicsEngine.LibraryManager.LoadLibrary (libraryName, "assets/tk421", prefix, binaryFormat ? LibraryManager.LibraryFormat.Binary : LibraryManager.LibraryFormat.Json, false);
				disposeActions.Add (() => graphicsEngine.LibraryManager.UnloadLibrary (libraryName));
			}
		}

		public void RequireAudio (string audioName, string group = null, AudioPlayMode mode = AudioPlayMode.Immediate, int voiceCount = 1 )
		{
			if (!audioEngine.IsLoaded (audioName))
			{
				Console.WriteLine ("LoadAudio {0} {1}", audioName , voiceCount);

				// A null result is logged through the resource loader, but the clear action below
				// is still queued.
				if (audioEngine.Load (audioName, group, false, mode, voiceCount) == null)
					resourceLoader.LogResource (audioName, "audio");
				disposeActions.Add (() => audioEngine.ClearSound (audioName));
			}
		}

		public void RequireAudio (string[] audioNames, string group = null )
		{
			foreach (var a in audioNames) {
				RequireAudio (a, group, AudioPlayMode.Immediate, 1);
			}
		}

		public void RequireSFX (string[] sfxNames, int voiceCount = 1 )
		{
			foreach (var a in sfxNames) {
				// With one voice, each effect gets its own group named after itself; with several
				// voices, no group is given.
				RequireAudio (a, voiceCount > 1 ? null : a, AudioPlayMode.Immediate, voiceCount);
			}
		}	


		public void RequireSFXPrefix (string prefix, int voiceCount = 1 )
		{
			// Matching ignores case, and an empty prefix selects every known audio resource.
			var sfxs = resourceLoader.AudioResourceNames.Where(x => x.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();

			RequireSFX(sfxs.ToArray(), voiceCount);
		}

		/// <summary>
		/// Music is loaded into the "music" group in queued mode with a single voice.
		/// </summary>
		public void RequireMusic (string musicName)
		{
			RequireAudio (musicName, "music", AudioPlayMode.Queued, 1);
		}
		#endregion


		#region Private vars

		/// <summary>
		/// Truncates toward zero: 0.51 s * 60 = 30.6 becomes 30 frames.
		/// </summary>
		private int SecondsToFrames (float seconds) { return (int)(seconds * FPS); }

		#endregion
	}
}
