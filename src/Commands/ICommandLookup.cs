/*
 * Resolves command type entries by string identifier or by runtime type, or lists all of them.
 */
using System;
using System.Collections.Generic;
using Fennelia.Networking.Games;

namespace Fennelia.Networking.Commands
{
	public interface ICommandLookup
	{
        CommandTypes Get(string identifier);

        CommandTypes Get(Type type);

        List<CommandTypes> GetAll();
	}
}
