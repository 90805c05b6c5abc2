/*
 * Scrolls the material's main texture by a per-frame offset. Separately, Rotate turns the mesh UVs
 * to an absolute angle measured from the first UVs it captured.
 */
using UnityEngine;

public class MaterialScroller : MonoBehaviour
{
	public float				mHorizontalSpeed;
	public float				mVerticalSpeed;
	private Vector2				mOffset;
	private Vector2[]			mOriginalUVs;
	private Mesh				mMesh;
	
	/// <summary>
	/// Fetched in Awake so that Rotate works even if it is called before Start.
	/// </summary>
	public void					Awake()
	{
		mMesh = ((MeshFilter)gameObject.GetComponent("MeshFilter")).mesh;
	}
	public void					Start()
	{
		if (mOriginalUVs == null)
		{
			mOriginalUVs = mMesh.uv;
		}
	}
	public void					Update()
	{
		mOffset -= new Vector2( 1 , 0 ) * mHorizontalSpeed * Time.deltaTime + new Vector2( 0 , 1 ) * mVerticalSpeed * Time.deltaTime;
		// Wraps each axis back by one unit: an x of -1.02 becomes -0.02, which keeps the offset
		// from growing without bound.
		if (mOffset.x < -1)
		{
			mOffset.x += 1;
		}
		if (mOffset.y < -1)
		{
			mOffset.y += 1;
		}
		renderer.material.SetTextureOffset("_MainTex", mOffset);
	}
	public void					Rotate(float _angle)
	{
		if (mOriginalUVs == null)
		{
			mOriginalUVs = mMesh.uv;
		}
		
		Vector2[] uvs = mMesh.uv;
		for (int i = 0; i < uvs.Length; ++i)
		{
			uvs[i] = mOriginalUVs[i] - new Vector2(0.5f, 0.5f);
			uvs[i] = (Vector2)(Quaternion.Euler( 0, 0, -_angle ) * uvs[i]);
			uvs[i] += new Vector2(0.5f, 0.5f);
		}
		
		mMesh.uv = uvs;
	}
}
