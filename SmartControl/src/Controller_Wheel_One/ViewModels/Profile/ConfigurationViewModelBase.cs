/*
 * Shared base for the profile configuration view models. It keeps the dongle controller that each
 * subclass passes in, raises PropertyChanged for WPF bindings, and makes every subclass supply its
 * own Dispose so it can release its subscriptions and child view models.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LibEvremex.Sim_Wheel_One;

namespace SmartControl.Controller_Wheel_One.ViewModels.Profile;

public abstract class ConfigurationViewModelBase : INotifyPropertyChanged, IDisposable
{
    protected readonly SimWheelOneDongleController DongleController;

    public ConfigurationViewModelBase(SimWheelOneDongleController dongleController)
    {
        DongleController = dongleController;
    }
    
    public abstract void Dispose();

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Raises one PropertyChanged event per name, in the order given.
    /// </summary>
    protected virtual void OnPropertiesChanged(params string[] propertyNames)
    {
        foreach (var propertyName in propertyNames)
            OnPropertyChanged(propertyName);
    }

    /// <summary>
    /// Compares with the type's default equality comparer. When the values are equal it leaves the
    /// field alone, raises nothing and returns false; otherwise it stores the value, notifies under
    /// the caller's property name and returns true.
    /// </summary>
    protected bool RaiseAndSetIfChanged<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;

        field = value;
        OnPropertyChanged(propertyName);

        return true;
    }
}
