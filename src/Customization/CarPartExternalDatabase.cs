/*
 * Holds a local flag and car parts keyed by integer id.
 */
using System.Collections.Generic;

namespace Customization
{
	public class CarPartExternalDatabase
	{
		public bool isLocal = false;
		public Dictionary<int, CarPart> nativeParts = new Dictionary<int, CarPart>();
	}
}
