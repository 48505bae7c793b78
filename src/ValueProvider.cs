/*
 * Gives concrete, serializable container types for value-provider interfaces over a reference
 * type.
 */
using System;
using Assets.IUnified;

[Serializable]
public class ValueProvider<T> : IUnifiedContainer<IValueProvider<T>> where T : class { }

[Serializable]
public class ObservableValueProvider<T> : IUnifiedContainer<IObservableValueProvider<T>> where T : class { }
