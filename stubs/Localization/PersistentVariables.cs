// Stand-in for UnityEngine.Localization.SmartFormat.PersistentVariables (Unity Localization): the
// variables a LocalizedString fills its placeholders from. Setting a variable's Value tells the
// strings that hold it, which then give their text again to whoever listens.
using System;
using System.Collections.Generic;

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    public interface IVariable
    {
        object GetSourceValue();
    }

    public interface IVariableValueChanged : IVariable
    {
        event Action<IVariable> ValueChanged;
    }

    [Serializable]
    public class Variable<T> : IVariableValueChanged
    {
        [SerializeField]
        private T m_Value;

        public event Action<IVariable> ValueChanged;

        public T Value
        {
            get => m_Value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_Value, value))
                {
                    return;
                }
                m_Value = value;
                ValueChanged?.Invoke(this);
            }
        }

        public object GetSourceValue() => m_Value;

        public override string ToString() => m_Value?.ToString() ?? "";
    }

    [Serializable]
    public class IntVariable : Variable<int>
    {
    }

    [Serializable]
    public class StringVariable : Variable<string>
    {
    }
}
