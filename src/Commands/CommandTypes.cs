/*
 * Holds one command's identifier and the type found for each of its roles; any role the container
 * lacks is null. ToString reports whether each role was found, not the type names.
 */
using System;
using UnityEngine;

namespace Fennelia.Networking.Commands
{
	public struct CommandTypes
	{
		public string Identifier;
		public Type Container;
		public Type Request;
		public Type RequestValidator;
		public Type ResponseBuilder;
		public Type Response;
		public Type ResponseExecutor;

		public override string ToString()
		{
			return "---- CommandTypes ---- \n" +
				$"Identifier: {Identifier}\n" +
				$"Container: {Container != null}\n" +
				$"Request: {Request != null}\n" +
				$"Request Validator: {RequestValidator != null}\n" +
				$"Response Builder: {ResponseBuilder != null}\n" +
				$"Response: {Response != null}\n" +
				$"Response Executor: {ResponseExecutor != null}\n" +
				"---------------------";
		}
	}
}
