/*
 * MonoBehaviour whose Start and Update bodies are empty, adding no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using Binding;
using Binding.Base;
using TrackDescription = TrackUI.TrackDescription;

public class CreateRoomParamsTrackSelectorItemController : MonoBehaviour {
	private void Start() {
		
	}
	
	private void Update() {
		
	}
}
