/*
 * Helpers for property change notification and directory setup. Both ChangeAndNotify overloads
 * return false on an equal value; otherwise they store the value, raise PropertyChanged and return
 * true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;

namespace GnssChipConversation.Misc;

internal static class Extensions
{
    // Changes property value on given reference and executes PropertyChanged event if there are subscribers.
    internal static bool ChangeAndNotify<T>(this PropertyChangedEventHandler handler, ref T field, T value, Expression<Func<T>> memberExpression)
    {
        if (memberExpression == null)
            throw new ArgumentNullException(nameof(memberExpression));
        if (memberExpression.Body is not MemberExpression body)
            throw new ArgumentException("Lambda must return a property.");
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
        field = value;
        // The sender is recovered only when the member is read directly off a constant, as () =>
        // this.Name produces, by compiling and running that constant; for other lambdas the field
        // still changes but no event is raised.
        if (body.Expression is ConstantExpression constantExpression)
            handler?.Invoke(Expression.Lambda(constantExpression).Compile().DynamicInvoke(), new PropertyChangedEventArgs(body.Member.Name));
        return true;
    }

    internal static bool ChangeAndNotify<T>(this PropertyChangedEventHandler handler, ref T field, T value, object sender, IEnumerable<string> propertyNames)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
        field = value;
        // One event is raised per listed name, each with the sender the caller passed.
        foreach(var pn in propertyNames)
        {
            handler?.Invoke(sender, new PropertyChangedEventArgs(pn));
        }
        return true;
    }

    public static void UseAsDirectory(this string path)
    {
        if (!Directory.Exists(path))
        {
            Directory.CreateDirectory(path);
        }
    }
}
