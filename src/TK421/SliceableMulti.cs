/*
 * A textured polygon drawn with a colour tint that follows CookedPercent, which can be cut by a
 * line into two new pieces. Each instance owns a streaming vertex buffer, a static index buffer
 * and a shader. Render rebuilds the interleaved vertex data whenever its data is flagged out of
 * date or the parent's data was updated. Up to two UV sets are kept, and ShowUVs1 or ShowUVs2
 * chooses which set is written. Split clips the outline against the line into two triangle fans;
 * Dispose returns the buffers and shader to ResourcePool.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.ES20;
using Debug = System.Diagnostics.Debug;
using GL = OpenTK.Graphics.ES20.GL;
using MilliMath = Millipede.Core.MilliMath;


namespace TK421
{

	public class SliceableMulti : DisplayObject, IDisposable
	{
		/// <summary>
		/// Tint endpoints for CookedPercent: white at 0, lightBrown at 0.8 and darkBrown at 1.
		/// </summary>
		readonly Vector4 white = new Vector4(1, 1, 1, 1); 
		readonly Vector4 lightBrown = new Vector4 (0.8f, 0.635294163f, 0.368627459f, 1); 
		readonly Vector4 darkBrown = new Vector4 (0.450980395f, 0.333333343f, 0.08235294f, 1); 


		/// <summary>
		/// Split walks consecutive vertices as edges, so ido1's corners are taken in 0, 2, 3, 1
		/// order to trace the outline. ido2 contributes only its UVs and may be null.
		/// </summary>
		public SliceableMulti(Texture texture, ImageDisplayObject ido1, ImageDisplayObject ido2)
		{
			this.BlendMode = BlendMode.Normal;
			SourceImage1 = ido1;
			SourceImage2 = ido2;

			Vertices = new [] {
				ido1.Vertices[0],  ido1.Vertices[2], ido1.Vertices[3],  ido1.Vertices[1]
			};

			UVs = new List<Vector2[]> ();
			UVs.Add(new [] { ido1.UVs[0],  ido1.UVs[2], ido1.UVs[3],  ido1.UVs[1]});
			if (ido2 != null) {
				UVs.Add (new [] { ido2.UVs[0],  ido2.UVs[2], ido2.UVs[3],  ido2.UVs[1]});
			}

			this.Texture = texture;

			// Init buffers
			vertexArray = BufferManager.Instance.CreateStreamingBuffer<float>(BufferTarget.ArrayBuffer, Vertices.Length * 6);
			indexArray = BufferManager.Instance.CreateArrayBuffer<ushort>(BufferTarget.ElementArrayBuffer);
			// Each vertex is 6 floats: 4 position components at offset 0, then 2 texture
			// coordinates at offset 4.
			vertexArray.SetLayout(VertexAttribute.Position, 4, 0, 6);
			vertexArray.SetLayout(VertexAttribute.TexCoord, 2, 4, 6);
			// Two triangles sharing vertices 0 and 2 cover the quad.
			indexArray.SetBufferData(new ushort[] { 0, 1, 2, 0, 2, 3 }, 6, BufferUsage.StaticDraw);

			basicEffect = ShaderManager.Instance.LoadEffect("Shader.vsh", "ShaderDiffuseColour.fsh", true);
			basicEffect.SetUniform("tex0", this.Texture);

			// Setting the property also pushes the initial white tint to the shader.
			CookedPercent = 0;
		}


		/// <summary>
		/// Used for pieces made by Split. verts and each UV array must have the same length and
		/// follow the outline order, and inds indexes into verts.
		/// </summary>
		public SliceableMulti(Texture texture, Vector4[] verts, Vector2[] uvs1, Vector2[] uvs2, ushort[] inds)
		{

			Vertices = verts;

			UVs = new List<Vector2[]> ();
			UVs.Add(uvs1);
			if (uvs2 != null) {
				UVs.Add (uvs2);
			}

			this.Texture = texture;

			// Init buffers
			vertexArray = BufferManager.Instance.CreateStreamingBuffer<float>(BufferTarget.ArrayBuffer, Vertices.Length * 6);
			indexArray = BufferManager.Instance.CreateArrayBuffer<ushort>(BufferTarget.ElementArrayBuffer);
			vertexArray.SetLayout(VertexAttribute.Position, 4, 0, 6);
			vertexArray.SetLayout(VertexAttribute.TexCoord, 2, 4, 6);
			indexArray.SetBufferData(inds, inds.Length, BufferUsage.StaticDraw);

			basicEffect = ShaderManager.Instance.LoadEffect("Shader.vsh", "ShaderDiffuseColour.fsh", true);
			basicEffect.SetUniform("tex0", this.Texture);

			CookedPercent = 0;

		}



		// The texture being used
		public Texture Texture { get; private set;}

		// The custom shader being used for this data set
		public Shader CustomShader { get; set; }

		// The desired BlendMode of when rendered
		public BlendMode BlendMode { get; set; }

		// The 4 vertices representing a rectangle
		public Vector4[] Vertices { get; private set; }

		// The corresponding UV for the 4 vertices (same order)
		public List<Vector2[]> UVs { get; private set; }

		public ImageDisplayObject SourceImage1 { get; private set; }

		public ImageDisplayObject SourceImage2 { get; private set; }

		/// <summary>
		/// The shader keeps its own texture uniform, so it must be rebound here as well.
		/// </summary>
		public void UpdateTexture(Texture texture ) {
			this.Texture = texture;
			basicEffect.SetUniform("tex0", this.Texture);
		}

		/// <summary>
		/// Only flags the data; the chosen UV set is written on the next Render.
		/// </summary>
		public void ShowUVs1() {
			uvSetIndex = 0;
			gpuDataIsOutOfDate = true;
		}

		public void ShowUVs2() {
			// Has no effect when only one UV set exists.
			if (UVs.Count > 1) {
				uvSetIndex = 1;
				gpuDataIsOutOfDate = true;
			}
		}

		private int uvSetIndex;

		// The buffers to store the updated vertices
		private float[] transformedVertices;
		private readonly StreamingArrayBuffer<float> vertexArray;
		private readonly ArrayBuffer<ushort> indexArray;
		private readonly Shader basicEffect;

		private float cookedPercent;
		/// <summary>
		/// Lerps the tint in two bands. 0.4 gives colPerc 0.5, halfway from white to lightBrown;
		/// 0.9 gives (0.9 - 0.8) / 0.2 = 0.5, halfway from lightBrown to darkBrown. Values outside
		/// 0 to 1 extrapolate past the endpoints.
		/// </summary>
		public float CookedPercent {
			get { 
				return cookedPercent;
			} 
			set {
				cookedPercent = value;

				var startCol = white ;
				var endCol = lightBrown;
				var colPerc = 0f; 

				if (value > 0.8f) {
					colPerc = (value - 0.8f) / 0.2f;
					startCol = lightBrown;
					endCol = darkBrown;
				} else {
					colPerc = value / 0.8f;
				}

				var c = Vector4.Add(startCol, Vector4.Multiply(Vector4.Subtract(endCol, startCol), colPerc));
				basicEffect.SetUniform("colour", c);
			}
		}

		public override void Render(BufferedRenderTarget target, bool parentGPUDataWasUpdated = false)
		{

			// Flushes batched draws so they are submitted before this object draws from its own
			// buffers.
			target.FlushBuffers();

			// Update gpu data if needed
			if (gpuDataIsOutOfDate || parentGPUDataWasUpdated)
			{
				// Update layout from new world transform
				Matrix4 newTransform = WorldTransform;
				// A fresh array of 6 floats per vertex, matching the layout set in the
				// constructor.
				transformedVertices = new float[Vertices.Length * 6];

				for (int vi = 0, vc = Vertices.Length; vi < vc; ++vi)
				{
					var v = Vertices[vi];
					var uv = UVs[uvSetIndex][vi];
					var transformedVertex = Vector4.Transform(v, newTransform);
					var index = vi * 6;
					transformedVertices[index] = transformedVertex.X;
					transformedVertices[index + 1] = -transformedVertex.Y; // Flip y-axis to match convention
					transformedVertices[index + 2] = transformedVertex.Z;
					// Alpha rides in the fourth position component, since the position attribute
					// has 4 components.
					transformedVertices[index + 3] = WorldAlpha;
					transformedVertices[index + 4] = uv.X;
					transformedVertices[index + 5] = uv.Y;
				}

				// Write the the data to the buffers (should have been able to use Buffer subdata at some point)

				basicEffect.SetUniform("proj", target.View.ProjectionMatrix);

				vertexArray.UpdateBufferData(transformedVertices, transformedVertices.Length, BufferUsage.StreamDraw);
			}

			// Hidden or nearly transparent objects still refresh their buffers and still render
			// their children through base.Render.
			if (Visible && this.localAlpha > 0.01f) {
				target.Render(vertexArray, indexArray, basicEffect);
			}

			base.Render(target, parentGPUDataWasUpdated);
		}

		/// <summary>
		/// Transforms each vertex into globalToLocal space, takes the min and max on each axis, and
		/// unions that box with the base bounds when there are any.
		/// </summary>
		protected override RectangleF? GetBoundsImpl(Matrix4 globalToLocal)
		{
			var localBounds = base.GetBoundsImpl(globalToLocal);

			// This will be done in relation to globalToLocal
			var left = float.MaxValue;
			var top = float.MaxValue;
			var right = float.MinValue;
			var bottom = float.MinValue;
			var targetMatrix = WorldTransform * globalToLocal;

			foreach (Vector4 v in Vertices)
			{
				var res = Vector4.Transform(v, targetMatrix);
				left = Math.Min(res.X, left);
				right = Math.Max(res.X, right);
				top = Math.Min(res.Y, top);
				bottom = Math.Max(res.Y, bottom);
			}

			var spriteBounds = new RectangleF(left, top, right - left, bottom - top);
			return localBounds == null ? spriteBounds : RectangleF.Union(spriteBounds, localBounds.Value);
		}


		/**
		 * Splits the square defined by topLeft, topRight, bottomLeft, bottomRight in half 
		 */
		public SliceableMulti[] SplitMiddle()
		{
			// x value is the L/R split... MATH!
			var p1 = new PointF(Vertices[0].X + ((Vertices[3].X - Vertices[0].X) * 0.5f), 10);
			// Both points share the x halfway between vertices 0 and 3, so the cut is vertical.
			// With x values 0 and 100 it cuts at 50; the y values only set the direction.
			var p2 = new PointF(Vertices[0].X + ((Vertices[3].X - Vertices[0].X) * 0.5f), 0);

			return this.Split (p1, p2);
		}

		public SliceableMulti[] Split (PointF p1, PointF p2) {
			// Points closer than 0.0001 define no line, so the object comes back unsplit.
			var length = MilliMath.Length(MilliMath.Subtract(p2, p1));
			if (length < 0.0001f)
			{
				return new[] { this };
			}

			// We could do a bounds test here as an optimization for straight lines where we arn't splitting the whole sprite
			// This should speed up the block removal loop..

			var vertices = Vertices;
			var a = p2.Y - p1.Y;
			var b = p2.X - p1.X;
			var c = p1.Y * p2.X - p2.Y * p1.X;
			var aSqrd = a * a;
			var bSqrd = b * b;
			var abLength = Math.Sqrt(aSqrd + bSqrd);
			// Signed distance to the line through p1 and p2. For the SplitMiddle cut at x = 50, a
			// = -10, b = 0 and c = 500, giving 50 - x: a vertex at x 0 is +50 and goes left, one
			// at 100 is -50 and goes right.
			Func<Vector4, float> dist = p => (float)(((a * p.X) - (b * p.Y) + c) / abLength);
			var distToLine = vertices.Select(t => dist(t)).ToArray();

			var left = new List<List<Vector4>>();
			var right = new List<List<Vector4>>();

			var leftUv = new List<List<Vector2>>();
			var rightUv = new List<List<Vector2>>();

			var leftInds = new List<ushort[]>();
			var rightInds = new List<ushort[]>();

			// Vertex lists are rebuilt the same way for each UV set. Only the first pass's
			// vertices and indices build the results.
			for (var j = 0; j < UVs.Count; j++) {
				var newLeft = new List<Vector4>();
				var newRight = new List<Vector4>();

				var newLeftUv = new List<Vector2>();
				var newRightUv = new List<Vector2>();
		
				for (var i = 0; i < vertices.Length; i++)
				{
					var i1 = i;
					var i2 = (i + 1) % vertices.Length;

					// A vertex on the line is not added here. When its distance is exactly zero,
					// the previous edge's sign test adds it to both sides as an intersection at t
					// = 1.
					if (Math.Abs(distToLine[i1]) < 0.0001f)
					{
						continue;
					}

					if (distToLine[i1] > 0)
					{
						newLeft.Add(vertices[i1]);
						newLeftUv.Add (UVs[j] [i1]);
					}
					else
					{
						newRight.Add(vertices[i1]);
						newRightUv.Add (UVs[j] [i1]);
					}

					// When an edge changes sides, t places the crossing proportionally. Distances
					// 30 and -10 give t = 0.75, three quarters of the way along the edge, and the
					// same t interpolates the UVs.
					if (Math.Sign(distToLine[i2]) != Math.Sign(distToLine[i1]))
					{
						// Line passes through l/r boundry... add a point where the line crosses the boundry
						var t = Math.Abs(distToLine[i1]) / (Math.Abs(distToLine[i1]) + Math.Abs(distToLine[i2]));
						var intersection = this.GetSegmentIntersectionPoint(vertices[i1], vertices[i2], t);

						newRight.Add(intersection);
						newLeft.Add(intersection);


						var intersectionUV = this.GetSegmentIntersectionPoint(UVs[j][i1], UVs[j][i2], t);
						newLeftUv.Add(intersectionUV);
						newRightUv.Add(intersectionUV);

					}
				}

				left.Add (newLeft);
				right.Add (newRight);

				leftUv.Add (newLeftUv);
				rightUv.Add (newRightUv);

				// Test for concave emptyness

				if (newRight.Count == 0 || newLeft.Count == 0) {
					// An empty side means the line misses the shape, so it comes back unsplit.
					return new[] { this };
				}

				// Create indexes
				// topleft, topright, bottomright
				// topleft, bottomright, bottomleft

				// Indices

				// Triangle fan - 3 indices per tri
				var lCount = (newLeft.Count - 2) * 3;
				// A fan from vertex 0 makes n - 2 triangles. A 5-vertex piece gives 9 indices:
				// 0,1,2 / 0,2,3 / 0,3,4. The fan covers the piece when it is convex, as a line cut
				// of a convex outline is.
				var lInd = new ushort[lCount];

				for (ushort i = 0; i < lCount / 3; i++) {

					lInd [i * 3 + 0] = 0;
					lInd [i * 3 + 1] = (ushort)(i + 1);
					lInd [i * 3 + 2] = (ushort)(i + 2);

				}

				// Triangle fan - 3 indices per tri
				var rCount = (newRight.Count - 2) * 3;
				var rInd = new ushort[rCount];

				for (ushort i = 0; i < rCount / 3; i++) {

					rInd [i * 3 + 0] = 0;
					rInd [i * 3 + 1] = (ushort)(i + 1);
					rInd [i * 3 + 2] = (ushort)(i + 2);

				}

				// The results use index 0 of these lists plus the second UV set. Each piece shares
				// Texture, copies Position and Scale, and starts with CookedPercent 0.
				leftInds.Add (lInd);
				rightInds.Add (rInd);
			}

			// Slicing is done here
			return new[] { new SliceableMulti(Texture, left[0].ToArray(), leftUv[0].ToArray(), leftUv.Count > 1 ? leftUv[1].ToArray() : null, leftInds[0].ToArray ()) { Position = this.Position, Scale = this.Scale }, 
				new SliceableMulti(Texture, right[0].ToArray(), rightUv[0].ToArray(), rightUv.Count > 1 ? rightUv[1].ToArray() : null, rightInds[0].ToArray ()) { Position = this.Position, Scale = this.Scale } };
		}

		/// <summary>
		/// Linear interpolation: t = 0 gives start and t = 1 gives end.
		/// </summary>
		public Vector4 GetSegmentIntersectionPoint( Vector4 start , Vector4 end , double t ) {
			return start + (end - start) * (float)t;
		}

		public Vector2 GetSegmentIntersectionPoint( Vector2 start , Vector2 end , double t ) {
			return start + (end - start) * (float)t;

		}

		/// <summary>
		/// Pieces made by Split own separate buffers and shaders, so each must be disposed on its
		/// own.
		/// </summary>
		public void Dispose() {
			ResourcePool.ReleaseResource(vertexArray);
			ResourcePool.ReleaseResource(indexArray);
			ResourcePool.ReleaseResource(basicEffect);
		}

	}
}
