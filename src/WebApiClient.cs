using System;
using System.Collections;
using System.Collections.Generic;
using GameOverlay;
using SimpleJSON;
using UnityEngine;
using WebApiModels.Enums;

// The game's client of its web backend (GameSync.apiClient): posts a method with its fields and files and
// hands the parsed answer and an Error to the callback a frame later, as a network round trip would.
// The backend it reaches is WebBackend, the in-process stand-in of the game server.
public class WebApiClient
{
	// the session token the calls carry; GameSync sets it on login
	public string token { get; set; } = string.Empty;

	public void CallPost<T>(string method, Action<T, Error> callback, Dictionary<string, string> queryParams, Dictionary<string, string> data, Dictionary<string, byte[]> files = null)
	{
		var fields = new Dictionary<string, string>();
		if (queryParams != null)
		{
			foreach (KeyValuePair<string, string> param in queryParams)
				fields[param.Key] = param.Value;
		}
		if (data != null)
		{
			foreach (KeyValuePair<string, string> field in data)
				fields[field.Key] = field.Value;
		}
		TimeController.StartNow(Call(method, fields, files, callback));
	}

	private IEnumerator Call<T>(string method, Dictionary<string, string> fields, Dictionary<string, byte[]> files, Action<T, Error> callback)
	{
		yield return null;

		WebBackend.Answer answer = WebBackend.Handle(method, token, fields, files);
		T result = default(T);
		Error error = ToError(answer);
		if (!error.isError)
		{
			try
			{
				result = JSON.Parse<T>(answer.json, simpleParse: false);
			}
			catch (Exception e)
			{
				error = new Error(Error.EType.Parse, $"{method}: {e.Message}");
			}
		}

		if (error.isError)
			GameLog.Print(AlertLevel.Warning, "GameSync", $"Web call {method} failed: {error}");
		callback.SafeCall(result, error);
	}

	private static Error ToError(WebBackend.Answer answer)
	{
		switch (answer.code)
		{
			case WebApiResultCode.Ok:
				return Error.none;
			case WebApiResultCode.NotAuthorized:
				return new Error(Error.EType.Authorization, answer.message);
			default:
				return new Error(Error.EType.Server, $"{answer.code} {answer.message}");
		}
	}
}
