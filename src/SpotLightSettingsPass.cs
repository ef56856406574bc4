/*
 * A custom pass that draws nothing and instead limits how many spot lights cast shadows. Each
 * frame, Execute collects visible spot lights that cast shadows, with their squared distance to
 * the camera. It sorts them nearest first, gives the closest maximumSpotShdowsCount lights a very
 * large shadow fade distance and sets the rest to zero. Setup allocates the fixed-size arrays that
 * are reused every frame.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using System.Collections.Generic;
using System;
using Unity.Mathematics;

[Serializable]
public class SpotLightSettingsPass : CustomPass
{
	/// <summary>
	/// Set from QChangeSpotShadows; a value of 0 fades shadows out for every collected spot light.
	/// </summary>
	[Range(0,32)]
	public int maximumSpotShdowsCount = 8;
	
	 protected override void Setup(ScriptableRenderContext renderContext, CommandBuffer cmd)
	 {
		 // With no target buffers, the pass renders nothing itself.
		 targetColorBuffer = TargetBuffer.None;
		 targetDepthBuffer = TargetBuffer.None;
		 
		 lightDistance = new (int, float)[500];
		 additionalLightsData = new HDAdditionalLightData[500];
		 
		 lightDistanceComparer = new();
	 }
	 
	/// <summary>
	/// Pairs of an index into additionalLightsData and a squared camera distance; only the first
	/// lightsCount entries are meaningful each frame.
	/// </summary>
	private (int, float)[] lightDistance;
	private HDAdditionalLightData[] additionalLightsData;
	
	private LightDistanceComparer lightDistanceComparer;

	protected override void Execute(CustomPassContext ctx)
	{
		float3 cameraPosition = ctx.hdCamera.mainViewConstants.worldSpaceCameraPos;
		
		var visibleLights = ctx.cullingResults.visibleLights;
		
		var lightsCount = 0;
		for (var i = 0; i < visibleLights.Length; ++i)
		{
			if (visibleLights[i].lightType != LightType.Spot)
			{
				continue;
			}
			
			var light = visibleLights[i].light;
			if (light == null || light.shadows == LightShadows.None)
			{
				continue;
			}
			
			var lightLocalToWorldMatrix = visibleLights[i].localToWorldMatrix;
			float3 lightPosition = new (lightLocalToWorldMatrix.m03, lightLocalToWorldMatrix.m13, lightLocalToWorldMatrix.m23);
			
			var lightDir = lightPosition - cameraPosition;
			// Squared distance skips the square root and gives the same order.
			var lightDistanceSqr = math.dot(lightDir, lightDir);
			
			// The stored index lets the sorted order map back to the matching light data entry.
			lightDistance[lightsCount] = (lightsCount, lightDistanceSqr);
			
			light.TryGetComponent<HDAdditionalLightData>(out var additionalLightData);
			additionalLightsData[lightsCount] = additionalLightData;
			lightsCount++;
		}
		
		if (lightsCount == 0)
		{
			return;
		}

		
		// Example: distances 9, 1, 4 for lights 0, 1, 2 sort to lights 1, 2, 0; with a maximum of
		// 2, lights 1 and 2 keep shadows and light 0 fades to none.
		Array.Sort(lightDistance, 0, lightsCount, lightDistanceComparer);
		
		var minShadows = math.min(lightsCount, maximumSpotShdowsCount);
		
		for (var i = 0; i < minShadows; ++i)
		{
			var index = lightDistance[i].Item1;
			
			additionalLightsData[index].shadowFadeDistance = 10000.0f;
		}
		
		for (var i = minShadows; i < lightsCount; ++i)
		{
			var index = lightDistance[i].Item1;
			
			additionalLightsData[index].shadowFadeDistance = 0.0f;
		}
		
	}
	
	/// <summary>
	/// Orders by ascending distance; equal distances compare as equal.
	/// </summary>
	protected struct LightDistanceComparer : IComparer<(int, float)>
	{
		public int Compare((int, float) a, (int, float) b)
		{
			if (a.Item2 > b.Item2)
			{
				return 1;
			}
			else if (a.Item2 < b.Item2)
			{
				return -1;
			}
			return 0;
		}
	}
}
