/*
 * Extension methods that build mementos recording one value of an object, either from an explicit
 * getter and setter or from a property or field lambda, and then either return them or pass them
 * to a document's undo/redo history through Do. The lambda path checks that the member can be both
 * read and written, compiles the lambda as the getter, and builds and compiles an assignment
 * lambda as the setter. Both paths end in a ValueMemento, which reads the current value when it is
 * constructed.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

using Nortaza.UndoRedo;

namespace Nortaza.Documents
{
    public static class MementoHelpers
    {
        public static void SaveValueMemento<TSource,TValue>(this IDocument<TSource> target, Func<TSource, TValue> getter, Action<TSource, TValue> setter)
        {
            // The getter runs now, on target.Content, so the recorded value is the one present at
            // this call.
            target.UndoRedoHistory.Do(ValueMementoImplementation(target.Content, getter, setter));
        }
        public  static IMemento<TTarget> ValueMemento<TTarget, TValue>(this TTarget target, Func<TTarget, TValue> getter, Action<TTarget, TValue> setter)
        {
            return ValueMementoImplementation(target, getter, setter);
        }
      public static void SavePropertyMemento<TSource,TValue>(this IDocument<TSource> target, Expression<Func<TSource, TValue>> propertyLambda)
        {
            target.UndoRedoHistory.Do(PropertyMementoImplementation(target.Content, propertyLambda));
        }

        public static IMemento<TTarget> PropertyMemento<TTarget,TValue>(this TTarget target, Expression<Func<TTarget, TValue>> propertyLambda)
        {
            return PropertyMementoImplementation( target, propertyLambda);
        }

        public static void ResetHistory<TSource>(this IDocument<TSource> target)
        {
            // Only the history is cleared; the document content is left as it is.
            target.UndoRedoHistory.Clear();
        }


        #region Implementation

        private static IMemento<TTarget> ValueMementoImplementation<TTarget,TValue>(TTarget target, Func<TTarget, TValue> getter, Action<TTarget, TValue> setter)
        {
            return new ValueMemento <TTarget,TValue>(target, getter, setter);
        }

        private static IMemento<TTarget> PropertyMementoImplementation<TTarget, TValue>(TTarget target, Expression<Func<TTarget, TValue>> propertyLambda)
        {
            // Only a body that is a member access passes; a method call such as x => x.ToString(),
            // or a conversion such as x => (object)x.Count, throws ArgumentException here.
            MemberExpression memberExpression = propertyLambda.Body as MemberExpression 
                ?? throw new ArgumentException("Expression '" + propertyLambda.ToString() + "' refers to a method, not a property or field.");

            var member = memberExpression.Member;

            Func<TTarget, TValue> getter;
            // Fields must not be readonly and properties need both accessors; any other member
            // kind passes without a check. Example: for x => x.Count on a get-only property
            // CanWrite is false, so ArgumentException is thrown.
            switch (member.MemberType)
            {
                case MemberTypes.Field:
                    if(((FieldInfo)member).IsInitOnly) throw new ArgumentException("Expression '" + propertyLambda.ToString() + "' refers to a field that is read-only.");
                    break;                       
                case MemberTypes.Property:
                    PropertyInfo pi = (PropertyInfo)member;
                    if(!pi.CanWrite||!pi.CanRead) throw new ArgumentException("Expression '" + propertyLambda.ToString() + "' refers to a property that is either read-only or write-only.");
                    break;                    
            }

            getter = propertyLambda.Compile();
            // The setter reuses the lambda's own parameter, because memberExpression refers to it
            // and must stay bound in the new lambda. Example: for x => x.Name the setter compiles
            // to (x, value) => x.Name = value.
            var targetExp = propertyLambda.Parameters[0];          
            var valueExp = Expression.Parameter(typeof(TValue), "value");    
            Action<TTarget, TValue> setter = Expression.Lambda<Action<TTarget, TValue>>
                (
                    Expression.Assign(memberExpression, valueExp),
                    targetExp,
                    valueExp
                 ).Compile();
            // Both helper paths end here, so the current value is read through the compiled getter
            // at this point.
            return ValueMementoImplementation<TTarget,TValue>(target,getter,setter);
        }
        #endregion Implementation
    }
}
