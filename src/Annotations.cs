using System;

namespace Manager.Annotations
{
    /// <summary>
    /// Метод вызывает PropertyChanged для свойства с переданным именем (для ReSharper)
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
