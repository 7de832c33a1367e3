// Stand-in for 2D Toolkit (tk2d): sprite animation clips and the animator that steps through their frames.
using System;
using UnityEngine;

/// <summary>
/// A frame carries no art here; only the number of frames in a clip matters.
/// </summary>
[Serializable]
public class tk2dSpriteAnimationFrame {
}

[Serializable]
public class tk2dSpriteAnimationClip {
	public enum WrapMode { Loop, Once }

	public string name;
	public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
	public float fps = 30;
	public WrapMode wrapMode = WrapMode.Loop;
}

/// <summary>
/// Plays one clip of its list at a time (the first until another is played), stepping on its own
/// Update by scaled time or by UpdateAnimation. A Once clip stops on its last frame.
/// </summary>
public class tk2dSpriteAnimator : MonoBehaviour {
	public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];

	tk2dSpriteAnimationClip _clip;
	float _time;	// in frames since the clip's start
	int _frame;
	bool _isPlaying;

	public tk2dSpriteAnimationClip CurrentClip {
		get { return _clip ?? (clips.Length > 0 ? clips[0] : null); }
	}

	public int CurrentFrame {
		get { return _frame; }
	}

	public void Play() {
		_Play(CurrentClip, 0);
	}

	public void Play(string name) {
		_Play(Array.Find(clips, c => c.name == name), 0);
	}

	public void PlayFromFrame(int frame) {
		_Play(CurrentClip, frame);
	}

	// Frames past the end wrap around.
	public void SetFrame(int frame) {
		_clip = CurrentClip;
		_frame = frame % _clip.frames.Length;
		_time = _frame;
	}

	public void UpdateAnimation(float deltaTime) {
		if (_isPlaying) {
			_time += deltaTime * _clip.fps;
			_SetFrameFromTime();
		}
	}

	void Update() {
		UpdateAnimation(Time.deltaTime);
	}

	void _Play(tk2dSpriteAnimationClip clip, int frame) {
		_clip = clip;
		_time = frame;
		_isPlaying = true;
		_SetFrameFromTime();
	}

	void _SetFrameFromTime() {
		int count = _clip.frames.Length;
		_frame = Mathf.FloorToInt(_time);
		if (_clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop) {
			_frame %= count;
		} else if (_frame >= count - 1) {
			_frame = count - 1;
			_isPlaying = false;
		}
	}
}
