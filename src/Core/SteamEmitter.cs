/*
 * Pairs a particle emitter with the loose item it steams over and keeps the emitter's view on that
 * item on each Update. Dispose stops the emitter, detaches its view and drops both references.
 */
using System.Drawing;
using Millipede.Core;

//----------------------------------------------------------------------------------------------------

namespace App1.Core
{
	public class SteamEmitter
	{
		private PointF? positionOffset;

		public SteamEmitter (ParticleEmitter particleEmitter, LooseItem target)
		{
			ParticleEmitter = particleEmitter;
			Target = target;
		}

		//----------------------------------------------------------------------------------------------------

		// Public Properties

		public ParticleEmitter ParticleEmitter { get; private set; }
		public LooseItem Target { get; private set; }

		public void Update ()
		{
			if (Target != null && Target.Sliceable != null) {
				if (!positionOffset.HasValue) {
					
					// The offset from the item's position to the centre of its bounds, in the
					// emitter's parent space, is computed on the first update and reused
					// afterward.
					positionOffset = MilliMath.Subtract (MilliMath.Center (Target.Sliceable.GetBounds (ParticleEmitter.View.Parent)), Target.Sliceable.Position);
				}

				ParticleEmitter.View.Position = MilliMath.Add (Target.Sliceable.Position, positionOffset.Value);
			}
		}

		public void Dispose ()
		{
			if (ParticleEmitter != null) {
				ParticleEmitter.Stop (false);
				ParticleEmitter.View.RemoveFromParent ();
				ParticleEmitter = null;
			}

			Target = null;
		}
	}
}
