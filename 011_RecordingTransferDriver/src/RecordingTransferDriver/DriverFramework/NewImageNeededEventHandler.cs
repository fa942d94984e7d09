/*
 * Signature of the event a backdrop stream raises to ask for an image.
 */
namespace RecordingTransferDriver.DriverFramework
{
    public delegate void NewImageNeededEventHandler(object sender, NewImageNeededEventArgs e);
}
