/*
 * Sends a named log event through a KafkaSender that is created on first use and then reused by
 * both overloads. Each event carries the document title, or a fixed placeholder when no document
 * is given, along with the result flag and the build time. Any failure while creating the sender
 * or sending is caught and shown in a message box, so logging never throws to the caller.
 */
using Autodesk.Revit.DB;
using LogSenderLibrary.Senders;
using ReleaseTools.Helpers;
using Concept.LOG;
using Concept.Extensions;
using System.Windows;

namespace Concept.Helpers
{
    internal static class KLogger
  {
    static KafkaSender Sender { get; set; }
    /// <summary>
    /// doc.Title is read inside the try, so a null doc ends in the message box rather than an
    /// exception.
    /// </summary>
    public static void SendLog(string eventName, Document doc, bool res = true)
    {
      try
      {
        if (Sender ==  null) Sender = new KafkaSender();
        Sender.SendLogEventFromTemplate(eventName, doc.Title, res, BuildInfo.BuildDateTime);
      }
      catch
      {
        MessageBox.Show($"Произошла ошибка при отправке лога\nСвяжитесь с BIM-отделом компании Примерстрой", "Ошибка логирования");
      }
    }

    public static void SendLog(string eventName, bool res)
    {
      try
      {
        if (Sender ==  null) Sender = new KafkaSender();
        Sender.SendLogEventFromTemplate(eventName, $"Null doc", res, BuildInfo.BuildDateTime);
      }
      catch
      {
        MessageBox.Show($"Произошла ошибка при отправке лога\nСвяжитесь с BIM-отделом компании Примерстрой", "Ошибка логирования");
      }
    }
  }
}
