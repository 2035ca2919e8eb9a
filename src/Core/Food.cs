/*
 * Holds the food being prepared: solid loose items, up to three layered liquids and a heat level
 * that cooks the items and drives steam for each one. Dry items become LooseItems with whole and
 * chunk sliceables. Wet items raise a fill level and add coloured swirls, which stirring fades
 * into a blended base colour and which RenderWetLayer bakes into one sticky loose item. Each
 * Update moves the heat toward the current setting's target, retunes steam when the heated band
 * changes and eases the liquid scale toward the fill level. Gathering takes two calls:
 * AssessFoodToGather records start and end points, and UpdateFoodGather interpolates between them.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using Millipede.Core;
using TK421;

//----------------------------------------------------------------------------------------------------

namespace App1.Core
{
	public class Food : AppNode
	{
		public delegate void AddedLooseItem (LooseItem item);
		public enum FoodState { None }
		/// <summary>
		/// Bands of currentHeatedPercent, each 0.2 wide, with Burnt from 0.99 up.
		/// CurrentHeatedState never returns None, and refreshHeatedState relies on the numeric
		/// order of these values to scale steam.
		/// </summary>
		public enum HeatedState { None, Cold, Warm1, Warm2, Hot1, Hot2, Burnt }

		public const int TotalLiquidSwirls = 3;
		/// <summary>
		/// Each wet item adds between these amounts to liquidFilledLevel, more when the level is
		/// low (see AddWetItem).
		/// </summary>
		public const float LiquidFillRateMin = 0.02f;
		public const float LiquidFillRateMax = 0.1f;
		/// <summary>
		/// The target WetFoodClip scale is LiquidBaseScale times a value from LiquidScaleMin to
		/// LiquidScaleMax chosen by fill level, so it is 0.225 when empty and 0.4375 when full.
		/// </summary>
		public const float LiquidBaseScale = 0.5f;
		public const float LiquidScaleMin = 0.45f;
		public const float LiquidScaleMax = 0.875f;
		/// <summary>
		/// These are per-Update changes to currentHeatedPercent; at 1/900 per frame, heating from 0
		/// to the Heat1 target of 0.25 takes 225 updates.
		/// </summary>
		public const float HeatUpIncrement = 1f/900f;
		public const float CoolDownIncrement = 1f/750f;
		/// <summary>
		/// refreshHeatedState interpolates across these steam ranges by heated band; the Min values
		/// also seed the initial particle config.
		/// </summary>
		public const float SteamSpeedMin = 0.5f;
		public const float SteamSpeedMax = 3.5f;
		public const float SteamEndScaleMin = 1f;
		public const float SteamEndScaleMax = 1.5f;
		public const float SteamEmissionRateMin = 1f;
		public const float SteamEmissionRateMax = 4f;

		/// <summary>
		/// Heat level in [0, 1] that Update moves toward the heat setting's target;
		/// CurrentHeatedState derives its band from it.
		/// </summary>
		private float currentHeatedPercent = 0f;

		/// <summary>
		/// Loose items created from fish dry items, kept so ContainsWholeFish can check whether any
		/// fish is still whole.
		/// </summary>
		private List<LooseItem> wholeFish;

		private GameScene gameScene;

		/// <summary>
		/// Raised by AddWetItem and reset by RenderWetLayer; currentFilledScale eases toward the
		/// scale this level implies.
		/// </summary>
		private float liquidFilledLevel = 0f;
		private float currentFilledScale = 0f;

		private Shader liquidBaseShader;
		private List<ImageDisplayObject> liquidSwirlImages;
		private List<DisplayObject> liquidSwirlClips;

		private ImageDisplayObject liquidBase;

		/// <summary>
		/// Colour of the liquid present when exactly one exists. RotateFoodAroundPoint blends swirl
		/// colours with it but never overwrites it, so every blend is recomputed from this base.
		/// </summary>
		private OpenTK.Vector4 liquidBaseColour;

		/// <summary>
		/// Parallel lists: index i of each Items list matches index i of its From and To lists,
		/// which UpdateFoodGather relies on when it indexes them together.
		/// </summary>
		private List<LooseItem> liftUpItems;
		private List<LooseItem> liftDownItems;

		private List<PointF> liftUpFrom;
		private List<PointF> liftUpTo;

		private List<PointF> liftDownFrom;
		private List<PointF> liftDownTo;

		/// <summary>
		/// One steam emitter per loose item, added in AddLooseItem and removed through
		/// RemoveSteamEmitter.
		/// </summary>
		private Dictionary<LooseItem, SteamEmitter> steamEmitters;

		private TextureImage particleTexture;
		private ParticleEmitterConfig particleConfig;

		/// <summary>
		/// True while the heat is above Cold. It lets refreshHeatedState start or stop emitters
		/// only on a change, and it tells AddLooseItem to start a new emitter at once.
		/// </summary>
		private bool steamEmitting = false;

		//----------------------------------------------------------------------------------------------------

		public Food (GameScene gameScene)
		{
			this.gameScene = gameScene;

			LooseItems = new List<LooseItem> ();
			wholeFish = new List<LooseItem> ();

			// LayerMain holds the wet layer below the loose items; LayerParticles is a sibling
			// added after it, so steam sits outside the food layers.
			LayerMain = new DisplayObject ();
			LayerMain.Name = "LayerMain";

			LayerParticles = new DisplayObject ();
			LayerParticles.Name = "LayerParticles";

			View.AddChild (LayerMain);
			View.AddChild (LayerParticles);

			LayerWetLayer = new DisplayObject ();
			LayerLooseItems = new DisplayObject ();

			LayerWetLayer.Name = "LayerWetLayer";
			LayerLooseItems.Name = "LayerLooseItems";

			LayerMain.AddChild (LayerWetLayer);
			LayerMain.AddChild (LayerLooseItems);

			liftUpItems = new List<LooseItem> ();
			liftDownItems = new List<LooseItem> ();

			liftUpFrom = new List<PointF> ();
			liftUpTo = new List<PointF> ();

			liftDownFrom = new List<PointF> ();
			liftDownTo = new List<PointF> ();

			// The template's children liquidBase and scaleParent/liquidSwirl1 to liquidSwirl3 are
			// looked up by name below.
			WetFoodClip = graphicsEngine.LibraryManager.LoadFromTemplate ("FoodClip");
			LayerWetLayer.AddChild (WetFoodClip);

			liquidBase = GetFirstImageDisplayObject (WetFoodClip ["liquidBase"]);

			// Each image gets its own shader instance so its colour uniform can be set
			// independently; white is used until a liquid colour is applied.
			liquidBaseShader = graphicsEngine.EffectManager.LoadEffect ("Shader.vsh", "ShaderDiffuseColour.fsh", true);
			liquidBaseShader.SetUniform ("tex0", liquidBase.Texture);
			liquidBaseShader.SetUniform ("colour", new OpenTK.Vector4 (1f, 1f, 1f, 1f));

			liquidBase.Shader = liquidBaseShader;

			liquidSwirlImages = new List<ImageDisplayObject> ();
			liquidSwirlClips = new List<DisplayObject> ();

			for (int i = 0; i < TotalLiquidSwirls; i++) {
				DisplayObject clip = WetFoodClip ["scaleParent"]["liquidSwirl" + (i + 1)];
				liquidSwirlClips.Add (clip);

				ImageDisplayObject image = GetFirstImageDisplayObject (clip);

				Shader shader = graphicsEngine.EffectManager.LoadEffect ("Shader.vsh", "ShaderDiffuseColour.fsh", true);
				shader.SetUniform ("tex0", image.Texture);
				shader.SetUniform ("colour", new OpenTK.Vector4 (1f, 1f, 1f, 1f));

				image.Shader = shader;

				liquidSwirlImages.Add (image);
			}

			LiquidItems = new List<LiquidItem> ();
			// With no liquids yet, this hides WetFoodClip and every swirl.
			refreshLiquids ();

			particleTexture = graphicsEngine.LibraryManager.TextureImage ("ParticleSteam");
			// Speed and EndScale start at the lowest steam values; refreshHeatedState raises them
			// on the emitters as the heat band rises.
			particleConfig = new ParticleEmitterConfig
				{ 
					Lifespan = 0.5f,
					LifespanVariance = 0.3f,
					EmitterXVariance = 10f,
					EmitterYVariance = 10f,
					Speed = SteamSpeedMin,
					SpeedVariance = 0.3f,
					StartScale = 0.25f,
					EndScale = SteamEndScaleMin,
					EndScaleVariance = 0.2f,
					EmitAngle = 270f,
					EmitAngleVariance = 4f,
					StartAlpha = 0.5f,
					EndAlpha = 0f
				};

			steamEmitters = new Dictionary<LooseItem, SteamEmitter> ();
		}

		//----------------------------------------------------------------------------------------------------

		// Public Proporties

		public FoodState State { get; private set; }

		/// <summary>
		/// Example: 0.5 gives Warm2, 0.85 gives Hot2, and anything at 0.99 or above is Burnt.
		/// </summary>
		public HeatedState CurrentHeatedState {
			get {
				if (currentHeatedPercent < 0.2f)
					return HeatedState.Cold;

				if (currentHeatedPercent >= 0.2f && currentHeatedPercent < 0.4f)
					return HeatedState.Warm1;

				if (currentHeatedPercent >= 0.4f && currentHeatedPercent < 0.6f)
					return HeatedState.Warm2;

				if (currentHeatedPercent >= 0.6f && currentHeatedPercent < 0.8f)
					return HeatedState.Hot1;

				if (currentHeatedPercent >= 0.8f && currentHeatedPercent < 0.99f)
					return HeatedState.Hot2;

				return HeatedState.Burnt;
			}
		}

		public float AverageCookedPercent {
			get {
				float target = 0f;

				foreach (LooseItem looseItem in LooseItems)
					target += looseItem.CookedPercent;

				return target / LooseItems.Count;
			}
		}

		public CookingStation.HeatSetting CurrentHeatSetting { get; private set; }

		public List<LooseItem> LooseItems { get; private set; }
		public Food.AddedLooseItem AddedLooseItemDelegate { get; set; }

		public List<LiquidItem> LiquidItems { get; private set; }

		public bool HasDecoration { get; set; }

		/// <summary>
		/// Update heats the food only while this holds.
		/// </summary>
		public bool IsEdible 
		{
			get 
			{
				return LooseItems.Count > 0 || LiquidItems.Count > 0 || HasDecoration;
			}
		}

		//----------------------------------------------------------------------------------------------------

		// Public Properties

		public DisplayObject LayerMain { get; private set; }

		public DisplayObject LayerParticles { get; private set; }

		public DisplayObject LayerWetLayer { get; private set; }

		public DisplayObject LayerLooseItems { get; private set; }

		public DisplayObject WetFoodClip { get; private set; }

		//----------------------------------------------------------------------------------------------------

		// Public Properties

		public bool ContainsWholeFish
		{
			get
			{
				// Counts fish that are still in a large state and have a SliceableSibling set; any
				// such fish makes the result true.
				int count = 0;
				foreach (LooseItem fish in wholeFish.ToArray()) {
					if (fish.State == LooseItem.FoodState.CookedLarge || fish.State == LooseItem.FoodState.UncookedLarge) {
						if (fish.SliceableSibling != null)
							++count;
					}
				}

				return count > 0;
			}
		}

		//----------------------------------------------------------------------------------------------------

		// Public Functions

		public void ChangeState (FoodState state)
		{
			if ( State == state)
				return;

			State = state;
		}

		/// <summary>
		/// Turns a dry item into a LooseItem made of two SliceableMulti objects, the whole piece
		/// and the chunk piece. Each has raw and cooked images taken from templates named Item,
		/// then the type, then Normal, NormalCooked, Chunk or ChunkCooked.
		/// </summary>
		public void AddDryItem (DryItem dryItem)
		{
			gameScene.Boffo.ForceWakeUpIfAsleep ();

			// The global position is read first and later converted into LayerLooseItems space, so
			// the new item appears where the dry item was.
			PointF itemClipPosition = dryItem.ItemClip.LocalToGlobal (0f, 0f);

			// uncooked
			string normalTemplate = "Item" + dryItem.Type + "Normal";
			string normalCookedTemplate = "Item" + dryItem.Type + "NormalCooked";

			DisplayObject normalClip = graphicsEngine.LibraryManager.LoadFromTemplate (normalTemplate);
			normalClip.Name = dryItem.ItemClip.Name;
			normalClip.Scale = dryItem.ItemClip.Scale;
			normalClip.Rotation = dryItem.ItemClip.Rotation;

			DisplayObject normalCookedClip = graphicsEngine.LibraryManager.LoadFromTemplate (normalCookedTemplate);
			normalCookedClip.Name = dryItem.ItemClip.Name;
			normalCookedClip.Scale = dryItem.ItemClip.Scale;
			normalCookedClip.Rotation = dryItem.ItemClip.Rotation;

			ImageDisplayObject normal = GetFirstImageDisplayObject (normalClip);
			ImageDisplayObject normalCooked = GetFirstImageDisplayObject (normalCookedClip);

			SliceableMulti sliceableLargeLoose = new SliceableMulti (normal.Texture, normal, normalCooked);

			LayerLooseItems.AddChild (sliceableLargeLoose);

			sliceableLargeLoose.Scale = dryItem.ItemClip.Scale;

			// chunks
			string chunkTemplate = "Item" + dryItem.Type + "Chunk";
			string chunkCookedTemplate = "Item" + dryItem.Type + "ChunkCooked";

			DisplayObject chunkClip = graphicsEngine.LibraryManager.LoadFromTemplate (chunkTemplate);
			chunkClip.Name = dryItem.ItemClip.Name;
			chunkClip.Scale = dryItem.ItemClip.Scale;
			chunkClip.Rotation = dryItem.ItemClip.Rotation;

			DisplayObject chunkCookedClip = graphicsEngine.LibraryManager.LoadFromTemplate (chunkCookedTemplate);
			chunkCookedClip.Name = dryItem.ItemClip.Name;
			chunkCookedClip.Scale = dryItem.ItemClip.Scale;
			chunkCookedClip.Rotation = dryItem.ItemClip.Rotation;

			ImageDisplayObject chunk = GetFirstImageDisplayObject (chunkClip);
			ImageDisplayObject chunkCooked = GetFirstImageDisplayObject (chunkCookedClip);

			SliceableMulti sliceableLargeLooseCut = new SliceableMulti (chunk.Texture, chunk, chunkCooked);

			LayerLooseItems.AddChild (sliceableLargeLooseCut);

			// The chunk version starts hidden and is handed to LooseItem as the item's cut form.
			sliceableLargeLooseCut.Visible = false;
			sliceableLargeLooseCut.Scale = dryItem.ItemClip.Scale;

			LooseItem newLooseItem = new LooseItem (gameScene, LooseItem.FoodState.UncookedLarge, sliceableLargeLoose, sliceableLargeLooseCut);
			newLooseItem.SliceablePosition = LayerLooseItems.GlobalToLocal (itemClipPosition);
			newLooseItem.BounceLooseItem (5f, 12, true);
			AddLooseItem (newLooseItem);

			if (dryItem.Type == DryItem.DryItemType.Fish)
				wholeFish.Add (newLooseItem);
		}

		//----------------------------------------------------------------------------------------------------

		public void AddLooseItem (LooseItem looseItem)
		{
			// Null and duplicate items are ignored, so each item gets exactly one steam emitter
			// and the dictionary Add below never meets an existing key.
			if (looseItem != null && !LooseItems.Contains (looseItem)) {
				LooseItems.Add (looseItem);
				Add (looseItem);

				// Each item gets its own emitter, placed in LayerParticles and passed to Add in
				// the same way as the item.
				ParticleEmitter particleEmitter = new ParticleEmitter (new TextureImage[] { particleTexture }, particleConfig, 1f, 12);
				LayerParticles.AddChild (particleEmitter.View);
				Add (particleEmitter);

				steamEmitters.Add (looseItem, new SteamEmitter (particleEmitter, looseItem));

				// If steam is already on, the new emitter starts at once. refreshHeatedState then
				// skips its start branch and applies the current rate, speed and end scale to
				// every emitter, this one included.
				if (steamEmitting) {
					particleEmitter.Start (-1f);
					refreshHeatedState ();
				}

				// Listeners are told about the item only after its emitter exists.
				if (AddedLooseItemDelegate != null)
					AddedLooseItemDelegate (looseItem);
			}
		}

		//----------------------------------------------------------------------------------------------------

		public void RemoveLooseItem (LooseItem looseItem)
		{
			// Clears the item from wholeFish, its steam emitter, the node and LooseItems, and
			// disposes it; null is ignored.
			if (looseItem != null) {
				if (wholeFish.Contains (looseItem))
					wholeFish.Remove (looseItem);

				RemoveSteamEmitter (looseItem);

				Remove (looseItem, true);
				looseItem.Dispose ();
				LooseItems.Remove (looseItem);
			}
		}

		//----------------------------------------------------------------------------------------------------

		public void RemoveSteamEmitter (LooseItem looseItem)
		{
			// Items without an emitter are ignored.
			if (steamEmitters.ContainsKey (looseItem)) {
				SteamEmitter steamEmitter = steamEmitters [looseItem];

				if (steamEmitter != null) {
					Remove (steamEmitter.ParticleEmitter, true);
					steamEmitter.Dispose ();
					steamEmitters.Remove (looseItem);
				}
			}
		}

		//----------------------------------------------------------------------------------------------------

		public void AddWetItem (WetItem wetItem)
		{
			gameScene.Boffo.ForceWakeUpIfAsleep ();

			// Each addition fills a share of the remaining room. From empty the level becomes 0.02
			// + 0.08 * 1 = 0.1; from 0.1 it becomes 0.1 + 0.02 + 0.08 * 0.9 = 0.192, so the level
			// approaches 1 more slowly as it fills.
			liquidFilledLevel += LiquidFillRateMin + ((LiquidFillRateMax - LiquidFillRateMin) * (1f - liquidFilledLevel));
			liquidFilledLevel = MilliMath.Clamp (liquidFilledLevel, 0f, 1f);

			LiquidItem liquidItem = new LiquidItem (wetItem.Type);
			// The newest liquid goes to index 0 and only TotalLiquidSwirls are kept, so a fourth
			// liquid drops the oldest.
			LiquidItems.Insert (0, liquidItem);

			if (LiquidItems.Count > TotalLiquidSwirls)
				LiquidItems.RemoveAt (LiquidItems.Count - 1);

			refreshLiquids ();

			gameScene.WorkSpace.WetStation.UserAddedWetItem ();
		}

		//----------------------------------------------------------------------------------------------------

		// Private Functions
		private void refreshLiquids ()
		{
			// The base colour is set only while exactly one liquid is present; later liquids show
			// only as swirls. Swirl i shows LiquidItems[i] with alpha 1 minus its mixed amount, so
			// a fully mixed swirl vanishes.
			WetFoodClip.Visible = LiquidItems.Count > 0;

			if (LiquidItems.Count == 1) {
				liquidBaseColour = LiquidItems [0].LiquidColor;
				liquidBase.Shader.SetUniform ("colour", liquidBaseColour);
			}

			for (int i = 0; i < TotalLiquidSwirls; i++) {
				DisplayObject swirlClip = liquidSwirlClips [i];

				if (i < LiquidItems.Count) {
					swirlClip.Visible = true;
					swirlClip.Alpha = 1f - LiquidItems [i].mixed;

					ImageDisplayObject swirlImage = liquidSwirlImages [i];
					swirlImage.Shader.SetUniform ("colour", LiquidItems [i].LiquidColor);
				} else {
					swirlClip.Visible = false;
				}
			}
		}

		/// <summary>
		/// Bakes the visible liquid into a texture and replaces it with a sticky loose item.
		/// WetFoodClip is moved into a render-texture object on the scene view, centred at scale 1
		/// and rendered, then returned to its old parent, position and scale.
		/// </summary>
		public void RenderWetLayer ()
		{
			if (LiquidItems.Count > 0) {
				Size renderSize = new Size ((int) WetFoodClip.GetBounds (null).Width, (int) WetFoodClip.GetBounds (null).Height);
				Rectangle renderRect = new Rectangle (new Point (0, 0), renderSize);

				RenderTextureDisplayObject rto = new RenderTextureDisplayObject (renderRect, graphicsEngine.Screen.ContentScale);
				AddDisposable (rto);
				rto.Clear ();


				DisplayObject originalParent = WetFoodClip.Parent;
				PointF originalPosition = WetFoodClip.Position;
				float originalScale = WetFoodClip.Scale;

				gameScene.View.AddChild (rto);

				rto.AddChild (WetFoodClip);
				WetFoodClip.Position = new PointF (renderSize.Width * 0.5f, renderSize.Height * 0.5f);
				WetFoodClip.Scale = 1f;

				rto.RenderObjectToTexture (WetFoodClip, false);

				// The image is centred on its origin, matching the half-size offset used for the
				// clip above.
				ImageDisplayObject image = new ImageDisplayObject (rto.CloneTexture (), new OpenTK.Vector2(-renderSize.Width * 0.5f, -renderSize.Height * 0.5f), new OpenTK.Vector2 (renderSize.Width, renderSize.Height));


				rto.RemoveFromParent ();

				SliceableMulti liquidSliceableMulti = new SliceableMulti (image.Texture, image, null);
				liquidSliceableMulti.Name = "SliceableLiquid";
				liquidSliceableMulti.Scale = originalScale;

				// Index 0 places the baked liquid beneath every other loose item; because it is
				// sticky, overlapping items can become stuck to it through CheckIfItemsStuck.
				gameScene.WorkSpace.Food.LayerLooseItems.InsertChildAt (liquidSliceableMulti, 0);

				LooseItem looseItem = new LooseItem (gameScene, LooseItem.FoodState.UncookedLarge, liquidSliceableMulti, null);
				// The baked item sits at the origin and is excluded from scaling; its sliceable
				// already carries the clip's original scale.
				looseItem.SliceablePosition = PointF.Empty;
				looseItem.Sticky = true;
				looseItem.SupportsScaling = false;

				gameScene.WorkSpace.Food.AddLooseItem (looseItem);

				originalParent.AddChild (WetFoodClip);

				WetFoodClip.Position = originalPosition;
				WetFoodClip.Scale = originalScale;

				// Clearing the liquids hides WetFoodClip through refreshLiquids, so from here the
				// liquid is shown only by the baked item.
				LiquidItems.Clear ();
				liquidFilledLevel = 0f;

				refreshLiquids ();
			}
		}

		//----------------------------------------------------------------------------------------------------

		public void RotateFoodAroundPoint (float angleDelta, PointF pivot)
		{
			gameScene.WorkSpace.WetStation.UserMixed ();

			foreach (LooseItem looseItem in gameScene.WorkSpace.Food.LooseItems.ToArray ()) {
				PointF lip = looseItem.SliceablePosition;
				// Y is doubled here and halved after the rotation, so vertical distances count
				// double while the angle and radius are worked out.
				lip.Y *= 2f;

				// get polarity by comparing sliceable position to pivot position
				PointF relative = MilliMath.Subtract (lip, pivot);

				float speed = MilliMath.Length (relative);
				speed = Math.Max (speed, SteamSpeedMax);

				// Nearer items turn further. The radius is at least 3.5, and the factor falls from
				// 0.85 at that radius to 0 at 83.5 or beyond; at radius 43.5, (43.5 - 3.5) / 80 =
				// 0.5, so the item turns by half of angleDelta.
				float polarity =  1f - MilliMath.Clamp ((speed - SteamSpeedMax) / 80f, 0.15f, 1f);
				float angle = (float) Math.Atan2 (relative.Y, relative.X) + (angleDelta * polarity);
				float posX = (float) Math.Cos (angle) * speed;
				// X is limited to ±45 before Y is halved back.
				posX = Math.Max (-45f, Math.Min (posX, 45f));

				looseItem.SliceablePosition = new PointF (posX, (float) Math.Sin (angle) * speed);

				lip = looseItem.SliceablePosition;
				lip.Y /= 2f;
				looseItem.SliceablePosition = lip;
			}

			// The base colour, weighted 1, is averaged with each liquid's colour weighted by its
			// mixed amount. One liquid at mixed 0.5 gives (base + 0.5 * colour) / 1.5, with alpha
			// then forced to 1.
			OpenTK.Vector4 colourBase = liquidBaseColour;
			float mixCount = 1f;

			for (int i = 0; i < LiquidItems.Count; i++) {
				LiquidItem liquidItem = LiquidItems [i];
				DisplayObject swirlClip = liquidSwirlClips [i];

				// Each call mixes every liquid 0.007 more, so a liquid is fully mixed after about
				// 143 calls, and its swirl fades as it mixes.
				liquidItem.mixed += 0.007f;
				liquidItem.mixed = MilliMath.Clamp (liquidItem.mixed, 0f, 1f);

				swirlClip.Alpha = 1f - liquidItem.mixed;

				colourBase = OpenTK.Vector4.Add (colourBase, OpenTK.Vector4.Multiply (LiquidItems [i].LiquidColor, liquidItem.mixed));
				mixCount += liquidItem.mixed;

			}

			colourBase = OpenTK.Vector4.Divide (colourBase, mixCount);
			colourBase.W = 1f;

			liquidBase.Shader.SetUniform ("colour", colourBase);

			// The swirls turn by the same angle as the stir.
			foreach (DisplayObject clip in liquidSwirlClips)
				clip.Rotation += angleDelta;

		}

		//----------------------------------------------------------------------------------------------------

		public void setHeatBeingApplied (CookingStation.HeatSetting heatSetting)
		{
			// Update reads this setting to choose the target heat.
			if (CurrentHeatSetting != heatSetting)
				CurrentHeatSetting = heatSetting;

		}

		private void refreshHeatedState ()
		{
			// Runs when the heat band changes. Dropping to Cold stops every emitter; leaving Cold
			// starts each one after its own random frame delay. All delays share one name, so
			// Dispatch.Remove cancels pending starts before new ones are scheduled.
			if (CurrentHeatedState == HeatedState.Cold) {
				if (steamEmitting) {
					steamEmitting = false;

					Dispatch.Remove ("particleStartDelay");

					foreach (SteamEmitter steamEmitter in steamEmitters.Values)
						steamEmitter.ParticleEmitter.Stop (false);
				}
			} else {
				if (!steamEmitting) {
					steamEmitting = true;

					Dispatch.Remove ("particleStartDelay");

					foreach (SteamEmitter steamEmitter in steamEmitters.Values) {
						Dispatch.InFrames (
							count: MilliMath.RandomInt (0, 17),
							delegateAction: () => steamEmitter.ParticleEmitter.Start (-1f), 
							name: "particleStartDelay"
						);
					}
				}

				// With seven HeatedState values this is 5, so totalScale is 0.2 for Warm1, 0.8 for
				// Hot2 and 1 for Burnt; at Hot2 the emission rate is (int)(1 + 3 * 0.8) = 3.
				int TotalHeatStates = System.Enum.GetValues (typeof(HeatedState)).Length - 2; // -2 because None and Burnt are not counted
				float totalScale = MilliMath.Clamp ((float)((int)CurrentHeatedState - 1) / TotalHeatStates, 0f, 1f);

				foreach (SteamEmitter steamEmitter in steamEmitters.Values) {
					steamEmitter.ParticleEmitter.EmissionRate = (int)(SteamEmissionRateMin + ((SteamEmissionRateMax - SteamEmissionRateMin) * totalScale));
					steamEmitter.ParticleEmitter.Config.Speed = SteamSpeedMin + ((SteamSpeedMax - SteamSpeedMin) * totalScale);
					steamEmitter.ParticleEmitter.Config.EndScale = SteamEndScaleMin + ((SteamEndScaleMax - SteamEndScaleMin) * totalScale);
				}
			}
		}

		//----------------------------------------------------------------------------------------------------

		public override void Update ()
		{
			// 0. Update parent class
			base.Update ();

			// 1. Heat things up
			if (CurrentHeatedState != HeatedState.Burnt && IsEdible) {
				// Once Burnt is reached this block no longer runs, so the heat percent stops
				// changing.
				HeatedState oldHeatedState = CurrentHeatedState;

				float targetPercent = GetTargetPercentForHeatSetting (CurrentHeatSetting);

				// Below the target the heat rises; otherwise it falls, so at the target the
				// percent alternates around it. Items cook only while heating and only up to just
				// below the target, and nothing here lowers their cooked percent.
				if (targetPercent > currentHeatedPercent) {
					currentHeatedPercent += HeatUpIncrement;

					foreach (LooseItem looseItem in LooseItems) {
						if (looseItem.CookedPercent + HeatUpIncrement < targetPercent)
							looseItem.SetCookedPercent (looseItem.CookedPercent + HeatUpIncrement);
					}
				} else
					currentHeatedPercent -= CoolDownIncrement;

				currentHeatedPercent = MilliMath.Clamp (currentHeatedPercent, 0f, 1f);

				// Steam is retuned only when the band actually changes.
				if (oldHeatedState != CurrentHeatedState)
					refreshHeatedState ();
			}

			// 2. Update all steam emitters
			foreach (SteamEmitter steamEmitter in steamEmitters.Values)
				steamEmitter.Update ();

			// 3. Update filled level
			currentFilledScale = MilliMath.Lerp (currentFilledScale, LiquidBaseScale * (LiquidScaleMin + ((LiquidScaleMax - LiquidScaleMin) * liquidFilledLevel)), 0.2f);
			// The scale eases 20% of the way toward the fill-level target each frame; going from
			// 0.225 toward 0.4375, the first step gives 0.2675.
			WetFoodClip.Scale = currentFilledScale;
		}

		//----------------------------------------------------------------------------------------------------

		public void AssessFoodToGather (bool liftingUp)
		{
			// Only the lists for the chosen direction are rebuilt; the other direction's plan
			// stays until its own call.
			if (liftingUp) {
				liftUpItems.Clear ();
				liftUpFrom.Clear ();
				liftUpTo.Clear ();
			} else {
				liftDownItems.Clear ();
				liftDownFrom.Clear ();
				liftDownTo.Clear ();
			}

			// Items within 52 of the centre fling straight up from where they are. Farther items
			// are pulled toward the centre, to length scale * 52, where scale is their distance
			// over half the screen width; at distance 104 on a 640-wide screen that gives 0.325 *
			// 52 = 16.9.
			float width = 52f;

			foreach (LooseItem looseItem in LooseItems) {

				if (looseItem.StuckTo == null) {
					if (liftingUp) {
						liftUpItems.Add (looseItem);
						liftUpFrom.Add (looseItem.SliceablePosition);

						float distFromCentre = MilliMath.Length (looseItem.SliceablePosition);
						PointF flingPosition = looseItem.SliceablePosition;

						if (distFromCentre > width) {
							float scale = distFromCentre / (graphicsEngine.Screen.Width * 0.5f);

							flingPosition = MilliMath.Multiply (MilliMath.Normalised (flingPosition), scale * width);
						}

						// The fling point is raised by a random 50 to 120 units of negative Y.
						flingPosition.Y += MilliMath.RandomFloat (-50f, -120f);

						liftUpTo.Add (flingPosition);
					} else {
						liftDownItems.Add (looseItem);
						liftDownFrom.Add (looseItem.SliceablePosition);
						// Lowering keeps X and lands each item at a random Y between -18.2 and 13.
						liftDownTo.Add (new PointF (looseItem.SliceablePosition.X, MilliMath.RandomFloat (-width * 0.35f, width * 0.25f)));
					}
				}
			}


			// now grab anything which is stuck to anything in the Up or Down lists
			foreach (LooseItem looseItem in LooseItems) {

				// Stuck items follow the item they are stuck to, keeping their offset from it.
				// Copies of the lists are walked because the originals grow inside this loop, and
				// an item whose StuckTo is not in the moving list is left out.
				if (looseItem.StuckTo != null) {
					List<LooseItem> movedItems = null;
					List<PointF> from = null;
					List<PointF> to = null;

					if (liftingUp) {
						movedItems = new List<LooseItem> (liftUpItems);
						from = new List<PointF> (liftUpFrom);
						to = new List<PointF> (liftUpTo);
					} else {
						movedItems = new List<LooseItem> (liftDownItems);
						from = new List<PointF> (liftDownFrom);
						to = new List<PointF> (liftDownTo);
					}

					int count = 0;
					foreach (LooseItem item in movedItems) {

						if (liftingUp) {
							PointF relOffset = MilliMath.Subtract (looseItem.SliceablePosition, looseItem.StuckTo.SliceablePosition);
							if (item == looseItem.StuckTo) {
								liftUpItems.Add (looseItem);
								liftUpFrom.Add (MilliMath.Add (from [count], relOffset));
								liftUpTo.Add (MilliMath.Add (to [count], relOffset));
								break;
							}
						} else {
							PointF relOffset = MilliMath.Subtract (looseItem.SliceablePosition, looseItem.StuckTo.SliceablePosition);
							if (item == looseItem.StuckTo) {
								liftDownItems.Add (looseItem);
								liftDownFrom.Add (MilliMath.Add (from [count], relOffset));
								liftDownTo.Add (MilliMath.Add (to [count], relOffset));
								break;
							}
						}
						++count;
					}

				}

			}



		}

		//----------------------------------------------------------------------------------------------------

		public void UpdateFoodGather (float lift, bool liftingUp)
		{
			// lift runs from 0 to 1. Lifting moves items from From toward To as lift rises, while
			// lowering uses 1 - lift and so reaches To as lift falls to 0. AssessFoodToGather must
			// have run for the same direction first.
			int count = 0;
			List<LooseItem> movingItems = liftingUp ? liftUpItems : liftDownItems;

			foreach (LooseItem looseItem in movingItems) {
				PointF from = liftingUp ? liftUpFrom [count] : liftDownFrom [count];
				PointF to = liftingUp ? liftUpTo [count] : liftDownTo [count];

				looseItem.SliceablePosition = MilliMath.Lerp (from, to, liftingUp ? lift : 1f - lift);
				++count;
			}
		}

		public void CheckIfItemsStuck ()
		{
			foreach (LooseItem looseItem in LooseItems) {
				// Every item's StuckTo is recomputed from current overlaps.
				looseItem.StuckTo = getLooseItemStuckTo (looseItem);
			}
		}


		private LooseItem getLooseItemStuckTo (LooseItem looseItem)
		{
			// Sticky items never stick to anything. Other items stick to the first sticky item
			// whose sliceable bounds intersect theirs, measured in this node's View space.
			if (looseItem.Sticky)
				return null;

			foreach (LooseItem item in LooseItems) {

				if (item != looseItem && looseItem.Sliceable != null && item.Sticky) {

					if (item.GetSlicableBounds ().IntersectsWith (looseItem.Sliceable.GetBounds (View)))
						return item;
				}

			}
			return null;
		}
		//----------------------------------------------------------------------------------------------------

		// Public Static Functions
		public static ImageDisplayObject GetFirstImageDisplayObject (DisplayObject displayObject)
		{
			// Depth-first search that returns the object itself or the first image among its
			// descendants in child order; it returns null when there is none or the input is null.
			if (displayObject is ImageDisplayObject)
				return displayObject as ImageDisplayObject;

			ImageDisplayObject result = null;

			if (displayObject != null) {
				foreach (DisplayObject child in displayObject.Children) {
					ImageDisplayObject imageDisplayObject = GetFirstImageDisplayObject (child);
					if (imageDisplayObject != null) {
						result = imageDisplayObject;
						break;
					}
				}
			}

			return result;
		}

		//----------------------------------------------------------------------------------------------------

		// Private functions

		private float GetTargetPercentForHeatSetting (CookingStation.HeatSetting heatSetting)
		{
			// Settings not listed fall back to 0, the same as Off.
			switch (heatSetting) {
			case CookingStation.HeatSetting.Off:
				return 0.0f;

			case CookingStation.HeatSetting.Heat1:
				return 0.25f;

			case CookingStation.HeatSetting.Heat2:
				return 0.45f;

			case CookingStation.HeatSetting.Heat3:
				return 0.65f;

			case CookingStation.HeatSetting.Heat4:
				return 0.85f;

			case CookingStation.HeatSetting.Heat5:
				return 1.0f;
			}

			return 0f;
		}

		public override void Dispose ()
		{
			// A copy is walked because RemoveLooseItem removes entries from LooseItems.
			List<LooseItem> copy = new List<LooseItem> (LooseItems);

			foreach (LooseItem looseItem in copy) {
				gameScene.WorkSpace.Food.RemoveLooseItem (looseItem);
			}

			base.Dispose ();
		}
	}
}
