/*
 * Spins a mesh's texture around the UV centre. Each frame it rotates a private copy of the mesh's
 * UVs and writes them back, so the angle keeps accumulating at mDegreesPerSecond.
 */
using UnityEngine;

public class MaterialRotator : MonoBehaviour
{
	public float				mDegreesPerSecond;

	private Mesh				mMesh;
	private Vector2[]			mUVs;
	                       
	public void					Start()
	{
		mMesh = ((MeshFilter)gameObject.GetComponent("MeshFilter")).mesh;
		Vector2[] uvs = mMesh.uv;
		mUVs = new Vector2[uvs.Length];
		for (int i = 0; i < uvs.Length; ++i)
		{
			mUVs[i] = uvs[i];
		}
	}

	public void					Update()
	{
		for (int i = 0; i < mUVs.Length; ++i)
		{
			mUVs[i] -= new Vector2(0.5f, 0.5f);
			mUVs[i] = (Vector2)(Quaternion.Euler( 0, 0, mDegreesPerSecond * Time.deltaTime ) * mUVs[i]);
			mUVs[i] += new Vector2(0.5f, 0.5f);
		}
		mMesh.uv = mUVs;
	}
}
