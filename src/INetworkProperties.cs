/*
 * Key-value properties shared over the network; setting or removing a key is asynchronous, and
 * updates deliver an array of keys.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;

namespace Fennelia.Networking
{
	public interface INetworkProperties
	{
		public Action<string[]> onPropertiesUpdated { get; set; }

		public Dictionary<string, object> properties { get; }

		public Async<AsyncNetworkResponse> SetProperty(string key, object value);
		public Async<AsyncNetworkResponse> RemoveProperty(string key);
	}
}
