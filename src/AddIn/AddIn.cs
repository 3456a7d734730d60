using CheckBox.Driver;
using Serilog;

namespace AddIn
{
    /// <summary>
    /// The base of the 1C:Enterprise add-in: the driver's core and the errors that only 1C's side
    /// reports.
    /// </summary>
    public abstract class AddIn : ApplicationBase
    {
        /// <summary>Puts a readable text of the error, and its detail when given, into lastErrorText.</summary>
        protected void SetError(Error error, string detail)
        {
            lastErrorText = error.ToString().Replace('_', ' ') + (string.IsNullOrEmpty(detail) ? string.Empty : ": " + detail);
            Log.Error(lastErrorText);
        }
    }

    public enum Error
    {
        Значение_параметра_не_может_быть_пустым,
        Имя_параметра_не_может_быть_пустым,
        Ошибка_преобразования_параметра,
        Неизвестный_параметр,
        Не_предусмотрено_дополнительных_действий,
        Внутренняя_ошибка
    }
}
