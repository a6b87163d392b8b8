/*
 * The contract for turning messages into bytes and back, with a settable version and text
 * encoding.
 */
using System.Text;

namespace Unity.Licensing.Ipc {
    public interface ISerializer {
        byte[] Serialize<T>(T obj);

        object Deserialize(byte[] bytes, int index, int length);

        string Version { get; set; }

        Encoding Encoding { get; set; }
    }
}
