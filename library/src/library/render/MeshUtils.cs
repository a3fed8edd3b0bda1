/*
 * Builds simple Unity meshes and wraps them in new GameObjects that carry a MeshFilter and a
 * MeshRenderer. There are two shapes, both centred on the origin: a flat rectangle lying in the XZ
 * plane and a flat disc in the XY plane. The create...Object methods add the components and assign
 * the mesh, and the textured variants also set the renderer's material.
 */
using UnityEngine;

namespace library.render
{
	public class MeshUtils
	{
		public MeshUtils(){}
		
		public static GameObject createTexturedMeshObject(int width, int height, Material material, bool tiled = true)
		{
			GameObject result = createMeshObject(width,height,tiled);
			MeshRenderer mr = result.GetComponent<MeshRenderer>();
			mr.material = material;
			return result;
		}
		/// <summary>
		/// With tiled left true, UVs run from 0 to width and from 0 to height, so a repeating
		/// texture appears once per world unit. Passing false replaces them with a 0..1 range, so
		/// the texture stretches once over the whole quad.
		/// </summary>
		public static GameObject createMeshObject(int width, int height, bool tiled = true)
		{
			GameObject res = new GameObject();
			
			MeshFilter mf = res.AddComponent<MeshFilter>();
			MeshRenderer mr = res.AddComponent<MeshRenderer>();
			
			Mesh mesh = createMesh(width,height);
			
			if(tiled == false)
			{
				mesh.uv = mapSimpleUV(1,1,.01f);
				mesh.RecalculateBounds();
				mesh.RecalculateNormals();
			}
			
			mf.mesh = mesh;
			return res;
		}
		
		public static Mesh createMesh(int width, int height)
		{
			Mesh mesh = new Mesh();
			mesh.vertices = mapSimpleVertices(width,height);
			mesh.uv = mapSimpleUV(width,height);
			mesh.triangles = mapSimpleTriangles();
			mesh.RecalculateBounds();
			mesh.RecalculateNormals();
			return mesh;
		}
	
		//returns a flat-disc looking mesh with the specified material
		public static GameObject createTexturedCircularMeshObject(float radius, Material material)
		{
			GameObject result = createCircularMeshObject(radius);
			MeshRenderer mr = result.GetComponent<MeshRenderer>();
			mr.material = material;
			
			//no shadows for these meshes
			mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			mr.receiveShadows = false;
			
			return result;
		}
		
		//returns a flat-disc looking mesh (NO MATERIAL SET)
		public static GameObject createCircularMeshObject(float radius)
		{
			GameObject res = new GameObject();
			
			MeshFilter mf = res.AddComponent<MeshFilter>();
			MeshRenderer mr = res.AddComponent<MeshRenderer>();
			
			Mesh mesh = createCircularMesh(radius);
			
			mf.mesh = mesh;
			return res;
		}
		
		//returns a flat-disc looking mesh
		public static Mesh createCircularMesh(float radius)
		{
			// Uses one centre vertex plus 40 rim vertices; 360/40 gives a 9-degree step, and the
			// integer division is exact only while len-1 divides 360.
			const int len = 41;
			
			Mesh mesh = new Mesh();
			
			Vector3[] vertices = new Vector3[len];
			Vector2[] uvs = new Vector2[len];
			int[] tris = new int[len*3];
			
			//first vertex at 0,0
			vertices[0] = Vector3.zero;
			uvs[0] = new Vector2(0.5f,0.5f);
			
			//how many degrees per iteration?
			float degreesPerStep = 360/(len-1);
			
			//calc vertices in a circle formation
			for(int i=1;i<len;i++)
			{
				//direction on the unit circle, -1...1; the rim vertex sits at the radius
				Vector3 rim = Quaternion.AngleAxis(degreesPerStep*(i-1),Vector3.back) * Vector3.up;
				vertices[i] = rim * radius;
				// Maps the rim direction from -1..1 to 0..1 so the texture's centre lands on the
				// disc centre; the first rim vertex, at angle 0, points up and gets uv (0.5,1).
				uvs[i] = new Vector2(0.5f+(rim.x/2.0f),0.5f+(rim.y/2.0f));
			}
			
			//connect the center with each pair of neighbouring rim vertices
			for(int i = 0; (i + 2) < len;i++)
			{
				int ti = i*3;
				tris[ti] = 0;
				tris[ti+1] = i+1;
				tris[ti+2] = i+2;
			}
			// The loop wrote triangles (0,1,2) up to (0,39,40); the closing triangle (0,40,1) in
			// the last three slots joins the last rim vertex back to the first.
			int li = tris.Length-3;
			tris[li] = 0;
			tris[li+1] = len-1;
			tris[li+2] = 1;

			mesh.vertices = vertices;
			mesh.uv = uvs;
			mesh.triangles = tris;
			mesh.RecalculateBounds();
			mesh.RecalculateNormals();
			return mesh;
		}
		
		
	
		
		protected static Vector3[] mapSimpleVertices(int width, int height)
		{
			// For width 4 and height 2 the corners lie at (±2,0,±1); the UVs from mapSimpleUV
			// follow the same corner order.
			Vector3[] res = new Vector3[]{
				new Vector3(width*0.5f,0.0f,height*0.5f),
				new Vector3(width*0.5f,0.0f,height*-0.5f),
				new Vector3(width*-0.5f,0.0f,height*0.5f),
				new Vector3(width*-0.5f,0.0f,height*-0.5f)
			};
			
			return res;
		}
        
		protected static Vector2[] mapSimpleUV(int width, int height, float offset = 0.01f)
		{
			// Each UV extends the offset past the edge of its range, so width 4 and height 2 give
			// corners from (-0.01,-0.01) up to (4.01,2.01).
			Vector2[] res = new Vector2[]{ 
				new Vector2((float)width + offset,(float)height + offset),
				new Vector2((float)width + offset, 0f - offset),
				new Vector2(0f - offset,(float)height + offset),
				new Vector2(0f - offset, 0f - offset)
			};
			return res;
		}
		
		protected static int[] mapSimpleTriangles()
		{
			// Two triangles share the diagonal from vertex 1 to vertex 2 and together cover the
			// quad.
			int[] res = new int[]{
				0,1,2,
				2,1,3
			};
			return res;
		}
	}
}
