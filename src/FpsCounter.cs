/*
 * Measures frames per second from Environment.TickCount by averaging per-frame rates over
 * 0.3-second windows, and in debug builds shows the value on a button that reloads the current
 * scene.
 */
using UnityEngine;
using System;

public class FpsCounter : MonoBehaviour
{
	int _lastTickCount = 0;
	float _deltaTime = 0;
	double _accum = 0;
	uint _frames = 0;
	float _timeleft = 0;
	float _updateInterval = 0.3f;
	int _fps = 30;
	public int fps { get { return _fps; } }
	
	protected void Start () 
	{
		_timeleft = _updateInterval;     

		_frames = 0;
		_accum = 0.0f;
		_lastTickCount = Environment.TickCount;
	}
	
	protected void Update () 
	{
		try
		{
			_deltaTime = (Environment.TickCount - _lastTickCount) / 1000.0f;    
			_timeleft -= _deltaTime;
			// Clamping the delta to 1 ms avoids division by zero, and 20 ms frames each add 50, so
			// the window average is 50.
			_accum += 1 / Mathf.Clamp (_deltaTime, 0.001f, float.PositiveInfinity);
			_frames++;  
			_lastTickCount = Environment.TickCount;
			if( _timeleft <= 0.0f ) 
			{
				_fps = (int)(_accum / _frames);
				_timeleft = _updateInterval;
				_accum = 0.0f;
				_frames = 0;
			}
		}
		catch (System.Exception ex)
		{
			_accum = 0.0f;
			_frames = 0;

			Debug.Log(ex.Message);
		}
	}

	protected void OnGUI()
	{
		if (UnityEngine.Debug.isDebugBuild
		    && GUI.Button(new Rect(10, Screen.height - 40, 80, 30), "fps: " + fps))
		{
			Application.LoadLevel(Application.loadedLevel);
		}
	}
}
