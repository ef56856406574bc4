/*
 * Base asset type exposing the mesh and material a flare renders with.
 */
using UnityEngine;

public abstract class FlareData : ScriptableObject
{
    public abstract Material Material { get; }
    public abstract Mesh     Mesh { get; }
}
