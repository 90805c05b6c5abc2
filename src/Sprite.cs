/*
 * Animates a sprite sheet on a quad mesh by shifting all of the mesh's UVs. The constructor cuts
 * the texture into a grid of frames, and animations are lists of frame indices, each with its own
 * duration and an optional event. PlayAnim selects an animation, Update counts down the current
 * frame's time and steps forward, and ActivateFrame moves the UVs so that the mesh's top-left UV
 * vertex sits on the frame's corner.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Sprite
{
    public delegate void OnFrameEvent(Sprite _sprite);

    private List<Frame> mFrames = new List<Frame>();
    private List<Animation> mAnimations = new List<Animation>();
    
    private Animation mActiveAnim;
    private int mActiveFrame;
    private float mTimer;
    private Mesh mMesh;
    private bool mAnimEnded;
    /// <summary>
    /// Mesh vertex indices of the four UV corners, filled by CalculateVertexOrder: 0 top-left, 1
    /// top-right, 2 bottom-right, 3 bottom-left. ActivateFrame reads only entry 0.
    /// </summary>
    private int[] mVertexsIdx = new int[4];
    private GameObject mOwner;
    private Vector2[] mUVs;

    public Sprite(GameObject _owner, float _xStart, float _yStart, float _cellWidth, float _cellHeight, int _numRows, int _numCols)
    {
        mOwner = _owner;
        mMesh = ((MeshFilter)_owner.GetComponent("MeshFilter")).mesh;
        // Must run before any frame is activated, because ActivateFrame depends on mVertexsIdx.
        CalculateVertexOrder();
        
        float lXIter = _xStart;
        float lYIter = _yStart;
        float lTextureWidth = _owner.renderer.material.mainTexture.width;
        float lTextureHeight = _owner.renderer.material.mainTexture.height;
        // Frames are added row by row, so a frame's index is row * _numCols + column. With 4
        // columns, row 1, column 2 is frame 6.
        for (int i = 0; i < _numRows; ++i)
        {
            for (int j = 0; j < _numCols; ++j)
            {
                mFrames.Add(new Frame(lXIter, lYIter, _cellWidth, _cellHeight, lTextureWidth, lTextureHeight));
                lXIter += _cellWidth;
            }
            lXIter = _xStart;
            lYIter += _cellHeight;
        }
    }

    public void End()
    {
        if (mMesh != null)
        {
            // Destroys the mesh obtained from MeshFilter.mesh in the constructor.
            GameObject.Destroy(mMesh);
        }
    }

    public int AddAnimation(string _name, bool _loop, float _genericFrameTime, params int[] _frames)
    {
        Animation lAnimation = new Animation(_name, _loop);
        lAnimation.AddFrames(_genericFrameTime, _frames);
        mAnimations.Add(lAnimation);
        // The returned index is the one AddAnimationFrame expects.
        return mAnimations.Count-1;
    }

    public int AddAnimation(string _name, bool _loop)
    {
        Animation lAnimation = new Animation(_name, _loop);
        mAnimations.Add(lAnimation);
        return mAnimations.Count - 1;
    }

    public void AddAnimationFrame(int _animIdx, float _frameTime, OnFrameEvent _frameEvent, params int[] _frames)
    {
        Animation lAnimation = mAnimations[_animIdx];
        foreach (int i in _frames)
        {
            // Every listed frame gets the same time and event.
            lAnimation.AddFrame(_frameTime, _frameEvent, i);
        }
    }

    public void PlayAnim(string _anim, int _initialFrame=0)
    {
        // If two animations share a name, Find returns the first. A name that matches none gives
        // null.
        Animation lActiveAnim = mAnimations.Find(item => item.mName == _anim);
        // Replaying the current animation keeps its frame position and ignores _initialFrame,
        // unless it has ended, in which case it starts again.
        if (lActiveAnim != mActiveAnim || mAnimEnded)
        {
            mActiveAnim = lActiveAnim;
            mActiveFrame = _initialFrame;
            mAnimEnded = false;
        }
        // Passing -1 as the previous frame makes ActivateFrame always apply the UVs, even when the
        // frame did not change.
        ActivateFrame(mActiveAnim, mActiveFrame, -1);
    }

    public int GetNumFrames(string _anim)
    {
        Animation lAnim = mAnimations.Find(item => item.mName == _anim);
        // The name must match an added animation.
        return lAnim.mFrames.Count;
    }

    private void ActivateFrame(Animation _anim, int _frame, int _prevFrame)
    {
        // Nothing is done when the frame has not changed.
        if (_frame != _prevFrame)
        {
            Animation.FrameInfo lInfo = _anim.mFrames[_frame];
            Frame lFrame = mFrames[lInfo.mFrameIdx];
            Vector2[] lUVs = mMesh.uv;

            // The frame's full duration replaces the timer, so any overshoot from Update is
            // dropped. With a 0.1 frame time and a 0.15 step, the timer reaches -0.05 and is then
            // reset to 0.1.
            mTimer = lInfo.mTime;

            // A single offset is applied to every vertex, so the quad's UV size is kept and only
            // its position moves. If the top-left vertex is at (0.25, 1) and the frame starts at
            // (0.5, 1), every UV shifts by (0.25, 0).
            Vector2 lDelta = lFrame.mInitialUV - lUVs[mVertexsIdx[0]];
            for (int i = 0; i < lUVs.Length; ++i)
            {
                lUVs[i] += lDelta;
            }
            mMesh.uv = lUVs;

            // The event fires after the UVs are applied, so a handler sees the new frame.
            if (lInfo.mEvent != null) lInfo.mEvent(this);
        }
    }

    public void Update(float _delta)
    {
        if (mActiveAnim != null)
        {
            // At most one frame is advanced per call, however large _delta is.
            mTimer -= _delta;

            if (mTimer <= 0)
            {
                int lPrevFrame = mActiveFrame;

                ++mActiveFrame;
                if (mActiveFrame >= mActiveAnim.mFrames.Count)
                {
                    if(mActiveAnim.mLoop)
                    {
                        mActiveFrame = 0;
                    }
                    else
                    {
                        // The last frame stays on screen. mActiveFrame is left one past the end,
                        // and PlayAnim resets it.
                        mAnimEnded = true; //No more loop
                    }
                }

                if(!mAnimEnded)
                {
                    ActivateFrame(mActiveAnim, mActiveFrame, lPrevFrame);
                }
            }
        }
    }

    public bool IsPlaying()
    {
        // Also true before any animation has played, because mAnimEnded starts false.
        return !mAnimEnded;
    }

    public GameObject GetOwner()
	{
		return mOwner;
	}

	public void Stop()
	{
		// With no active animation, Update does nothing. Because mAnimEnded is set, the next
		// PlayAnim restarts from _initialFrame.
		mActiveAnim = null;
		mAnimEnded = true;
	}

    private void CalculateVertexOrder()
    {
        //Sort the UVs and get the vertex idx
        Vector2[] lUVs = mMesh.uv;

        Vector2[] lUVOrdered = new Vector2[4];

        //Simple check to know if it is initialized
        bool[] lUVInitialized = new bool[4];

        for (int i = 0; i < lUVs.Length; ++i)
        {
            //Round the float to 2 decimals
            lUVs[i] = new Vector2((float)Math.Round(lUVs[i].x, 2), (float)Math.Round(lUVs[i].y, 2));

            // Each corner keeps the last vertex that is at least as far out in both directions.
            // The >= and <= tests let later vertices win ties.
            if (!lUVInitialized[0] || (lUVs[i].x <= lUVOrdered[0].x && lUVs[i].y >= lUVOrdered[0].y))
            {
                lUVInitialized[0] = true;
                lUVOrdered[0] = lUVs[i];
                mVertexsIdx[0] = i;
            }
            if (!lUVInitialized[1] || (lUVs[i].x >= lUVOrdered[1].x && lUVs[i].y >= lUVOrdered[1].y))
            {
                lUVInitialized[1] = true;
                lUVOrdered[1] = lUVs[i];
                mVertexsIdx[1] = i;
            }
            if (!lUVInitialized[2] || (lUVs[i].x >= lUVOrdered[2].x && lUVs[i].y <= lUVOrdered[2].y))
            {
                lUVInitialized[2] = true;
                lUVOrdered[2] = lUVs[i];
                mVertexsIdx[2] = i;
            }
            if (!lUVInitialized[3] || (lUVs[i].x <= lUVOrdered[3].x && lUVs[i].y <= lUVOrdered[3].y))
            {
                lUVInitialized[3] = true;
                lUVOrdered[3] = lUVs[i];
                mVertexsIdx[3] = i;
            }
        }


        //Do the initial UVRects
        mUVs = new Vector2[lUVs.Length];
        // mUVs holds the rounded copy; the mesh's own UVs are not changed here.
        for (int i = 0; i < lUVs.Length; ++i)
        {
            mUVs[i] = lUVs[i];
        }
    }


    class Frame
    {
        public Vector2 mInitialUV;
        public Vector2 mFinalUV;

        public Frame(float _x, float _y, float _cellWidth, float _cellHeight, float _textureWidth, float _textureHeight)
        {
            // V is flipped because _y is measured down from the top of the texture. On a 256-pixel
            // texture, a 64-pixel cell at (64, 0) gives initial (0.25, 1) and final (0.5, 0.75).
            mInitialUV = new Vector2(_x/_textureWidth, 1-(_y/_textureHeight));
            mFinalUV = new Vector2((_x+_cellWidth)/_textureWidth, 1-((_y+_cellHeight)/_textureHeight));
        }
    }

    class Animation
    {
        public class FrameInfo
        {
            /// <summary>
            /// Seconds this frame is shown before Update moves to the next.
            /// </summary>
            public float mTime;
            public OnFrameEvent mEvent;
            /// <summary>
            /// Index into the sprite's grid of frames.
            /// </summary>
            public int mFrameIdx;

            public FrameInfo(float _time, OnFrameEvent _event, int _frameIdx)
            {
                mTime = _time;
                mEvent = _event;
                mFrameIdx = _frameIdx;
            }
        }

        public string mName;
        public bool mLoop;
        public List<FrameInfo> mFrames = new List<FrameInfo>();

        public Animation(string _name, bool _loop)
        {
            mName = _name;
            mLoop = _loop;
        }

        public void AddFrames(float _genericFrameTime, params int[] _frames)
        {
            foreach (int i in _frames)
            {
                AddFrame(_genericFrameTime, null, i);
            }
        }

        public void AddFrame(float _time, OnFrameEvent _event, int _frameIdx)
        {
            mFrames.Add(new FrameInfo(_time, _event, _frameIdx));
        }
    }
}
