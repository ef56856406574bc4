/*
 * Data for one track sector: its left and right points, a blank flag, tuning values and the
 * indices of its clipping zones.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelvaLix.XDSPoints
{
    public class XDSSector
    {
        public Vector3 leftPoint;

        public Vector3 rightPoint;

        public bool isBlank;

        public float weight;

        public float sideChangeFactor;

        public float minSpeed;

        public List<int> clipZoneIndices;
    }
}
