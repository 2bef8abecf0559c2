// Stand-in for 2D Toolkit (tk2d): sprites, sprite animator and camera, as the game's scripts use them.
using System;
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	public Color color = Color.white;
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
}

public class tk2dCamera : MonoBehaviour
{
}

public class tk2dSpriteAnimationClip
{
	public string name;
}

// The art is blank: a clip plays for one frame, then AnimationCompleted is called from the animator's next Update.
public class tk2dSpriteAnimator : MonoBehaviour
{
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;
	tk2dSpriteAnimationClip playing;

	public bool Playing
	{
		get { return playing != null; }
	}

	public void Play()
	{
		// Play() starts an unnamed clip here, whereas tk2d plays the current or default clip.
		Play("");
	}

	public void Play(string name)
	{
		playing = new tk2dSpriteAnimationClip();
		playing.name = name;
	}

	void Update()
	{
		if (playing == null) return;
		tk2dSpriteAnimationClip clip = playing;
		playing = null;
		if (AnimationCompleted != null) AnimationCompleted(this, clip);
	}
}
