/*
 * Links the game to Google-style sign-in on the Android activity and keeps the resulting email,
 * alias and connected flag. Start must run before Connect, Disconnect or SetKeepRunning, since it
 * fetches the activity and tells it this object's name. Sign-in results arrive as string messages
 * to OnSignInSucceeded or OnSignInFailed.
 */
using UnityEngine;
using System;
using System.Collections;

public class GameServices : MonoBehaviour
{
	public string email;
	public string alias;
	public bool connected;
	AndroidJavaObject activity;
	Action successCallback;
	Action failureCallback;
	
	static GameServices instance = null;
	
	public static GameServices Instance {
		get { 
			return instance;
		}
	}
	
	IEnumerator Start() {
		instance = this;
		DontDestroyOnLoad(gameObject);
		
		AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity");
		// Passes this object's name so the activity can send its sign-in results back here.
		activity.Call("setGameObjectCallback", name);
		
		yield return new WaitForSeconds(2f);
		activity.Call("connectOnStart");
	}
	
	/// <summary>
	/// The callbacks are one-shot: each result runs one, then clears both.
	/// </summary>
	public void Connect(Action successCallback, Action failureCallback) {
		Debug.Log("Connect");
		
		activity.Call("connect");
		this.successCallback = successCallback;
		this.failureCallback = failureCallback;
	}
	
	public void Disconnect() {
		Debug.Log("Disconnect");
		
		activity.Call("disconnect");
		connected = false;
	}
	
	void OnSignInFailed(string error) {
		Debug.Log("OnSignInFailed error=" + error);
		
		connected = false;
		successCallback = null;
		
		if(failureCallback != null) {
			failureCallback();
			failureCallback = null;
		}
	}
	
	void OnSignInSucceeded(string info) {
		Debug.Log("OnSignInSucceeded info=" + info);
		
		// Expects "email,alias". For example, "mail,Name" gives email "mail" and alias "Name";
		// input with no comma throws at data[1].
		string[] data = info.Split(new char[] {','});
		email = data[0];
		alias = data[1];
		connected = true;
		failureCallback = null;
		
		if(successCallback != null) {
			successCallback();
			successCallback = null;
		}
	}
	
	public void SetKeepRunning(bool keepRunning) {
		activity.Call("setKeepRunning", keepRunning);
	}
}
