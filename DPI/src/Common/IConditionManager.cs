/*
 * Disposable contract that initializes conditions and checks a named condition's validity.
 */
using System;

namespace SOLRELIO.Common
{
    public interface IConditionManager : IDisposable
    {
        bool IsConditionValid(string name);
        void InitializeConditions();
    }
}
