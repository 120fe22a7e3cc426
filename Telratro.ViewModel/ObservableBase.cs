/*
 * Base for view models that notify bindings of property changes. Each SetProperty overload
 * compares the stored and new values with Equals and stores the new value only on a real change,
 * then raises PropertyChanged. It returns whether a change happened, so callers can chain more
 * work onto it. The property name comes from the calling member or from a property-access lambda.
 */
using JetBrains.Annotations;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
namespace Telratro.ViewModel
{
public abstract class ObservableBase : INotifyPropertyChanged
{
public event PropertyChangedEventHandler PropertyChanged;

[NotifyPropertyChangedInvocator]
protected virtual void OnPropertyChanged(string propertyName)
{
	// Copying to a local first means a handler removed between the check and the call cannot cause
	// a null invocation.
	var handler = PropertyChanged;
	if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
}

[NotifyPropertyChangedInvocator]
protected virtual void OnPropertyChanged
	<T>(System.Linq.Expressions.Expression<Func<T>> selector)
{
	var propertyName = GetPropertyName(selector);
	OnPropertyChanged(propertyName);
}

static string GetPropertyName<T>
	(System.Linq.Expressions.Expression<Func<T>> selector)
{
	// Only a plain member access such as () => Name passes; a body like () => GetName() throws
	// ArgumentException.
	var memberExpression = selector.Body
		as System.Linq.Expressions.MemberExpression;
	if (memberExpression == null)
	{
		throw new ArgumentException
			("The expression body must be a member access expression");
	}
	return memberExpression.Member.Name;
}

[NotifyPropertyChangedInvocator]
protected virtual bool SetProperty<T>
	(ref T field, T newValue, [CallerMemberName] string propertyName = null)
{
	// Equals on equal values returns false without raising, so assigning the same value twice
	// notifies once.
	if (Equals(field, newValue))
	{
		return false;
	}
	field = newValue;
	OnPropertyChanged(propertyName);
	return true;
}

protected virtual bool SetProperty<T>
	(ref T field, T newValue, System.Linq.Expressions.Expression<Func<T>> selector)
{
	if (Equals(field, newValue))
	{
		return false;
	}
	field = newValue;
	OnPropertyChanged(selector);
	return true;
}
}
}
