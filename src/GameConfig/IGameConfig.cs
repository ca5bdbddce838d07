/*
 * Config contracts: a change callback, plus typed reads with a default.
 */
using System;

namespace Fennelia.GameConfig
{
    public interface IGameConfig
    {
        Action OnChanged { get; set; }
    }

    public interface ISimpleGameConfig : IGameConfig
    {
        T GetValue<T>(string key, T defaultValue);
    }
}
