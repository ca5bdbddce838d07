/*
 * Turns commands into JSON and back by wrapping each payload in an envelope that names the
 * command. It also hands out pooled validators, response builders and executors for a command.
 * Outgoing requests and responses are identified through the lookup from their runtime type.
 * Incoming ones are rebuilt by the factory from the envelope's identifier and then filled with
 * FromJsonOverwrite. Pools are created on first use, one per identifier and role, and each Spawn
 * returns the identifier so the caller can pass it back to the matching Despawn.
 */
using System;
using System.Collections.Generic;
using Fennelia.Utilities;
using UnityEngine;
using Zenject;

namespace Fennelia.Networking.Commands
{
	internal class CommandSerializer : ICommandSerializer
	{
		private IJsonSerializer _jsonSerializer;
		private CommandFactory _factory;
		private ICommandLookup _lookup;
		private Dictionary<string, ResponseBuilderPool> _responseBuilderPools = new Dictionary<string, ResponseBuilderPool>();
		private Dictionary<string, RequestValidatorPool> _requestValidatorPools = new Dictionary<string, RequestValidatorPool>();
		private Dictionary<string, ResponseExecutorPool> _responseExecutorPools = new Dictionary<string, ResponseExecutorPool>();

		[Serializable]
		private class SerializeableCommand
		{
			public string Identifier;
			public string Data;
			public int ResponseIdentifier;
			public SerializeableCommand(string identifier, string data, int responseIdentifier = 0)
			{
				Identifier = identifier;
				Data = data;
				ResponseIdentifier = responseIdentifier;
			}
		}

		[Inject]
		public CommandSerializer(IJsonSerializer jsonSerializer, CommandFactory commandFactory, ICommandLookup lookup)
		{
			_jsonSerializer = jsonSerializer;
			_factory = commandFactory;
			_lookup = lookup;
		}

		public string SerializeRequest(ICommandRequest request, int responseIdentifier = 0)
		{
			// The identifier is the container's simple name, so a request class nested in a
			// container named Move is sent as Move.
			var identifier = _lookup.Get(request.GetType()).Identifier;
			var requestJson = _jsonSerializer.ToJson(request);
			var originalCommand = new SerializeableCommand(identifier, requestJson, responseIdentifier);
			return _jsonSerializer.ToJson(originalCommand);
		}

		public ICommandRequest DeserializeRequest(string json, out int responseIdentifier)
		{
			var data = _jsonSerializer.FromJson<SerializeableCommand>(json);
			responseIdentifier = data.ResponseIdentifier;
			var request = _factory.CreateRequest(data.Identifier);
			// The instance from CreateRequest never ran a constructor, so any field missing from
			// Data keeps its default value.
			_jsonSerializer.FromJsonOverwrite(data.Data, request);
			return request;
		}

		public (string identifier, ICommandRequestValidator validator) SpawnValidator(ICommandRequest request)
		{
			var identifier = _lookup.Get(request.GetType()).Identifier;
			return (identifier, GetRequestValidatorPool(identifier).Spawn());
		}

		public void DespawnValidator(string identifier, ICommandRequestValidator validator)
		{
			GetRequestValidatorPool(identifier).Despawn(validator);
		}

		public (string identifier, ICommandResponseBuilder responseBuilder) SpawnResponseBuilder(ICommandRequest request)
		{
			var identifier = _lookup.Get(request.GetType()).Identifier;
			return (identifier, GetResponseBuilderPool(identifier).Spawn());
		}

		public void DespawnResponseBuilder(string identifier, ICommandResponseBuilder responseBuilder)
		{
			GetResponseBuilderPool(identifier).Despawn(responseBuilder);
		}

		public string SerializeResponse(ICommandResponse command)
		{
			var identifier = _lookup.Get(command.GetType()).Identifier;
			var responseJson = _jsonSerializer.ToJson(command);
			// Responses are always wrapped with ResponseIdentifier 0, and DeserializeResponse
			// never reads that field.
			var originalCommand = new SerializeableCommand(identifier, responseJson);
			return _jsonSerializer.ToJson(originalCommand);
		}

		public ICommandResponse DeserializeResponse(string json)
		{
			var data = _jsonSerializer.FromJson<SerializeableCommand>(json);
			var response = _factory.CreateCommand(data.Identifier);
			_jsonSerializer.FromJsonOverwrite(data.Data, response);
			return response;
		}

		public (string identifier, ICommandResponseExecutor responseExecutor) SpawnResponseExecutor(ICommandResponse response)
		{
			var identifier = _lookup.Get(response.GetType()).Identifier;
			return (identifier, GetResponseExecutorPool(identifier).Spawn());
		}

		public void DespawnResponseExecutor(string identifier, ICommandResponseExecutor executor)
		{
			GetResponseExecutorPool(identifier).Despawn(executor);
		}

		public bool IsSyncCommand(Type type)
		{
			// Returns true when the command's container class implements ISyncCommandContainer;
			// the type passed in can be any of the command's recorded types.
			return typeof(ISyncCommandContainer).IsAssignableFrom(_lookup.Get(type).Container);
		}

		public string GetIdentifier(Type type)
		{
			return _lookup.Get(type).Identifier;
		}

		// Pools
		private ResponseBuilderPool GetResponseBuilderPool(string identifier)
		{
			// The first request for an identifier creates and stores its pool, so all later Spawn
			// and Despawn calls for that identifier share one pool of reused instances.
			if (_responseBuilderPools.TryGetValue(identifier, out var pool)) return pool;

			pool = new ResponseBuilderPool(identifier, _factory);
			_responseBuilderPools.Add(identifier, pool);

			return pool;
		}

		private RequestValidatorPool GetRequestValidatorPool(string identifier)
		{
			if (_requestValidatorPools.TryGetValue(identifier, out var pool)) return pool;

			pool = new RequestValidatorPool(identifier, _factory);
			_requestValidatorPools.Add(identifier, pool);

			return pool;
		}

		private ResponseExecutorPool GetResponseExecutorPool(string identifier)
		{
			if (_responseExecutorPools.TryGetValue(identifier, out var pool)) return pool;

			pool = new ResponseExecutorPool(identifier, _factory);
			_responseExecutorPools.Add(identifier, pool);

			return pool;
		}
	}
}
