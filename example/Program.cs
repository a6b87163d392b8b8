/*
 * Tries the library by hand: each line of standard input is framed by IpcMessageWriter, split
 * again by IpcMessageReader and read by JsonSerializer, then printed as its type and its JSON.
 */
using System;
using System.IO;
using Unity.Licensing.Ipc;
using Unity.Licensing.Ipc.Messages;

var serializer = new JsonSerializer();
serializer.RegisterMessageType<ReturnLicenseRequest>(ReturnLicenseRequest.RequestMessageType);
serializer.RegisterMessageType<ReturnLicenseResponse>(ReturnLicenseResponse.ResponseMessageType);
serializer.RegisterMessageType<UpdateLicenseResponse>(UpdateLicenseResponse.ResponseMessageType);

string line;
while ((line = Console.ReadLine()) != null) {
    try {
        using var stream = new MemoryStream();
        new IpcMessageWriter(stream).WriteMessage(line);
        stream.Position = 0;
        foreach (var bytes in new IpcMessageReader(stream).GetMessages()) {
            var message = serializer.Deserialize(bytes, 0, bytes.Length);
            var json = serializer.Encoding.GetString(serializer.Serialize(message));
            Console.WriteLine($"{message.GetType().Name} {json}");
        }
    } catch (Exception e) when (e is ArgumentNullException || e is InvalidOperationException) {
        Console.WriteLine(e.Message);
    }
}
