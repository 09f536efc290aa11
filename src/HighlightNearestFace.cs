using UnityEngine;
using ProBuilder2.Common;

/// <summary>
/// Moves this object over a ProBuilder plane along a Perlin path and turns blue the plane face
/// whose centre is nearest.
/// </summary>
public class HighlightNearestFace : MonoBehaviour
{
	public float travel = 50f;
	public float speed = .2f;
	private pb_Object target;
	private pb_Face nearest;
	
	// This script demonstrates constructing a ProBuilder mesh at runtime and then highlighting
	// the face that the script is suspended over.  ProBuilder's ray-cast functionality is not
	// used in this demo, as the detection algorithm specific to this example is a bit cheaper in
	// terms of computation.
	void Start ()
	{
		target = pb_ShapeGenerator.PlaneGenerator(travel,travel,25,25,Axis.Up,false);
		target.SetFaceMaterial(target.faces, pb_Constant.DefaultMaterial);
		// Offsets the plane by half of travel on X and Z. Positions in Update span roughly 0 to
		// travel on those axes.
		target.transform.position = new Vector3(travel * .5f, 0f, travel * .5f);
		target.ToMesh();
		target.Refresh();

		Transform cam = Camera.main.transform;
		cam.position = new Vector3(25f, 40f, 0f);
		cam.localRotation = Quaternion.Euler(new Vector3(65f, 0f, 0f));
	}

	void Update ()
	{
		// Get a nicely smooth position based on X and Z.
		float t = Time.time * speed;
		Vector3 pos = new Vector3(Mathf.PerlinNoise(t,t) * travel, 2f, Mathf.PerlinNoise(t+1,t+1) * travel);
		// The position is set before the null check, so the object keeps moving even without a
		// target.
		transform.position = pos;

		if(target == null)
		{
			Debug.LogWarning("Missing the ProBuilder Mesh target!");
			return;
		}

		// Transform the position into object space so that we won't have to deal with moving the target object around.
		pos = target.transform.InverseTransformPoint(transform.position);

		// Reset the old highlight color.
		if(nearest != null)
			target.SetFaceColor(nearest, Color.white);
		
		int len = target.faces.Length;
		float dist = float.PositiveInfinity;
		// The plane needs at least one face. With the distance starting at infinity, the first
		// face compared always wins the first test.
		nearest = target.faces[0];
		
		// Now find the face whose center is closest to the cube.  To make our lives a bit easier, we won't first find
		// all the triangles that make up the faces, since we're going to generate this mesh using all quads (so no extrusion will impact
		// the performance of this algorithm).
		for(int i = 0; i < len; i++)
		{
			float f = Vector3.Distance(pos, FaceCenter(target, target.faces[i]));
			if(f < dist)
			{
				dist = f;
				nearest = target.faces[i];
			}
		}
		
		// And finally, highlight the nearest face by switching it's color to something different.
		target.SetFaceColor(nearest, Color.blue);
		target.RefreshColors();
	}

	// This method is used to find the 3-dimensional center of a face.
	Vector3 FaceCenter(pb_Object pb, pb_Face face)
	{
		// Averages the face's distinct vertices in object space. A quad at (0,0,0), (2,0,0),
		// (0,0,2) and (2,0,2) gives (1,0,1).
		Vector3[] v = pb.vertices;
		Vector3 res = Vector3.zero;
		
		for(int i = 0; i < face.distinctIndices.Length; i++)
		{
			res.x += v[ face.distinctIndices[i] ].x;
			res.y += v[ face.distinctIndices[i] ].y;
			res.z += v[ face.distinctIndices[i] ].z;
		}

		float mul = (float)face.distinctIndices.Length;
		res.x /= mul;
		res.y /= mul;
		res.z /= mul;
		
		return res;
	}
}
