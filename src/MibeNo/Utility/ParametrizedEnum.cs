/*
 * Serializes a chosen enum value next to a polymorphic parameters object and keeps the two in
 * step. UpdateParameters asks the subclass which parameters object fits the current enum value and
 * stores it when none is stored yet or the runtime type differs.
 */
using System;
using UnityEngine;

namespace MibeNo.Utility
{
    [System.Serializable]
    public abstract class ParametrizedEnum<TEnum, TParameters> : ParametrizedEnum where TEnum : Enum
    {
        [SerializeField] private TEnum enumValue;
        [SerializeReference] private TParameters parameters;
        protected abstract TParameters GetMatchingParameters(TEnum parametersType);

        protected TParameters Parameters => parameters;

        public override void UpdateParameters()
        {
            var newParams = GetMatchingParameters(enumValue);
            
            if (newParams == null)
            {
                parameters = newParams;
                return;
            }
            
            // When the stored object already has the matching runtime type it is kept, so values
            // edited in it survive repeated calls; a null match always clears it.
            if (parameters == null || parameters.GetType() != newParams.GetType())
            {
                parameters = newParams;
            }
        }
    }

    public abstract class ParametrizedEnum
    {
        public abstract void UpdateParameters();
    }
}
