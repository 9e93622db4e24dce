namespace UsbLibrary {
    /// <summary>
    /// Function callback for received data event
    /// </summary>
    /// <param name="args">Event parameters</param>
    internal delegate void DataRecievedEventHandler(object sender, DataRecievedEventArgs args);
    /// <summary>
    /// Function callback for send data event
    /// </summary>
    /// <param name="args">Event parameters</param>
    internal delegate void DataSendEventHandler(object sender, DataSendEventArgs args);
}
