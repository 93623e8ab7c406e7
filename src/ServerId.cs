/*
 * Holds a single string Id that any caller can read and set.
 */
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Xml.Serialization;

public class ServerId
{
    public string Id { get; set; }
}
