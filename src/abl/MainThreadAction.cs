/*
 * Bundles a sender, an argument object and a two-argument callback so they can be stored and
 * invoked together later.
 */
using UnityEngine;
using System;

namespace abl
{
	class MainThreadAction
	{
		public MainThreadAction(object _sender, object _args, Action<object, object> _callback)
		{
			sender = _sender;
			args = _args;
			callback = _callback;
		}

		private MainThreadAction() {}

		public object sender { get; private set; }
		public object args { get; private set; }
		public Action<object, object> callback { get; private set; }
	}
}
