/*
 * Recycles request validators for one command identifier. Spawn takes the oldest returned
 * validator from a first-in, first-out queue, or asks the factory for a new one when the queue is
 * empty.
 */
using System.Collections.Generic;

namespace Fennelia.Networking.Commands
{
	internal class RequestValidatorPool
	{
		private readonly string _identifier;
		private CommandFactory _commandFactory;

		private Queue<ICommandRequestValidator> _inactiveValidators = new Queue<ICommandRequestValidator>();

		public RequestValidatorPool(string identifier, CommandFactory commandFactory)
		{
			_identifier = identifier;
			_commandFactory = commandFactory;
		}

		public ICommandRequestValidator Spawn()
		{
			if (_inactiveValidators.Count > 0)
			{
				return _inactiveValidators.Dequeue();
			}

			return _commandFactory.CreateRequestValidator(_identifier);
		}

		public void Despawn(ICommandRequestValidator validator)
		{
			// Validators are queued as they are given, with no reset and no duplicate check.
			_inactiveValidators.Enqueue(validator);
		}
	}
}
