// Stand-in for XLua: the attribute that exposes C# to Lua, and LuaTable and LuaFunction, which the host
// fills or wraps around a delegate in place of a Lua state.
using System;
using System.Collections.Generic;

namespace XLua
{
    public enum GenFlag
    {
        No = 0
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Delegate)]
    public class LuaCallCSharpAttribute : Attribute
    {
        public LuaCallCSharpAttribute(GenFlag flag = GenFlag.No)
        {
            Flag = flag;
        }

        public GenFlag Flag { get; }
    }

    public class LuaTable
    {
        readonly Dictionary<object, object> fields = new Dictionary<object, object>();

        /// <summary>
        /// The host's part: fills the table, as a Lua script would.
        /// </summary>
        public void Set<TKey, TValue>(TKey key, TValue value)
        {
            fields[key] = value;
        }

        public TValue Get<TKey, TValue>(TKey key)
        {
            return fields.TryGetValue(key, out var value) ? (TValue)value : default(TValue);
        }

        public IEnumerable<object> GetKeys()
        {
            return new List<object>(fields.Keys);
        }
    }

    public class LuaFunction
    {
        readonly Func<object[], object[]> body;

        /// <summary>
        /// The host's part: the function's body, given as a delegate in place of Lua code.
        /// </summary>
        public LuaFunction(Func<object[], object[]> body)
        {
            this.body = body;
        }

        public object[] Call(params object[] args)
        {
            return body(args);
        }
    }
}
