// Stand-in for the KPnPcinfWCF back-end service, which can't be had here. It listens on
// 127.0.0.1 at the port given, speaks the .NET Message Framing protocol with binary encoding as
// a NetTcpBinding(SecurityMode.None) client does, and hands each call to one Service object per
// connection (the session), printing a line for every call it serves.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Xml;
using KPnPcinfBD.ServiceReference;

namespace KPnPcinfWCF
{
    /// <summary>
    /// Main accepts loopback connections and serves each on the thread pool. Serve skips the
    /// version, mode, via and encoding values unchecked and answers the preamble end with 0x0B. For
    /// each sized envelope it decodes with one binary session encoder kept for the connection,
    /// calls Dispatch, and writes 0x06, the size and the reply. Sizes take 7 bits a byte, low bits
    /// first, with the high bit set on all but the last: 300 goes out as 0xAC 0x02. Dispatch
    /// invokes the contract method named by the action's last segment; an exception becomes a
    /// Sender fault with its message. An end record is echoed and closes the connection.
    /// </summary>
    class Program
    {
        const string Ns = "http://valrevia";
        const string Soap = "http://www.w3.org/2003/05/soap-envelope";

        static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("KPnPcinfWCF listening on " + listener.LocalEndpoint);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }

        static void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
                BufferManager buffers = BufferManager.CreateBufferManager(0, 0);
                var service = new Service();
                try
                {
                    for (int record = stream.ReadByte(); record != -1; record = stream.ReadByte())
                    {
                        switch (record)
                        {
                            case 0x00: Read(stream, 2); break;                  // version
                            case 0x01: case 0x03: Read(stream, 1); break;       // mode, known encoding
                            case 0x02: Read(stream, ReadSize(stream)); break;   // via
                            case 0x0C: stream.WriteByte(0x0B); break;           // preamble end, ack
                            case 0x06:                                          // sized envelope
                                Message request = encoder.ReadMessage(new ArraySegment<byte>(Read(stream, ReadSize(stream))), buffers, encoder.ContentType);
                                ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                                stream.WriteByte(0x06);
                                WriteSize(stream, reply.Count);
                                stream.Write(reply);
                                break;
                            case 0x07:                                          // end
                                stream.WriteByte(0x07);
                                return;
                            default:
                                throw new InvalidDataException("Unknown record " + record);
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        static byte[] Read(Stream stream, int count)
        {
            var bytes = new byte[count];
            stream.ReadExactly(bytes);
            return bytes;
        }

        static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                byte next = Read(stream, 1)[0];
                size |= (next & 0x7F) << shift;
                if (next < 0x80)
                    return size;
            }
        }

        static void WriteSize(Stream stream, int size)
        {
            for (; size >= 0x80; size >>= 7)
                stream.WriteByte((byte)(size | 0x80));
            stream.WriteByte((byte)size);
        }

        /// <summary>
        /// Calls the IKPnPcinfWCF method that the action names, with the in and ref parameters of
        /// the request's wrapper element, and answers with its result, out and ref parameters, or
        /// with a fault carrying the message of what it threw.
        /// </summary>
        static Message Dispatch(Service service, Message request)
        {
            string action = request.Headers.Action;
            MethodInfo method = typeof(IKPnPcinfWCF).GetMethod(action.Substring(action.LastIndexOf('/') + 1));
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            XmlDictionaryReader body = request.GetReaderAtBodyContents();
            body.ReadStartElement(method.Name, Ns);
            foreach (ParameterInfo parameter in parameters.Where(p => !p.IsOut))
                args[parameter.Position] = Serializer(parameter.ParameterType, parameter.Name).ReadObject(body);
            Console.WriteLine(method.Name + "(" + string.Join(", ", parameters.Where(p => !p.IsOut).Select(p => Show(args[p.Position]))) + ")");
            Message reply;
            try
            {
                object result = method.Invoke(service, args);
                reply = Message.CreateMessage(request.Version, action + "Response", new Body(writer =>
                {
                    writer.WriteStartElement(method.Name + "Response", Ns);
                    if (method.ReturnType != typeof(void))
                        Serializer(method.ReturnType, method.Name + "Result").WriteObject(writer, result);
                    foreach (ParameterInfo parameter in parameters.Where(p => p.ParameterType.IsByRef))
                        Serializer(parameter.ParameterType, parameter.Name).WriteObject(writer, args[parameter.Position]);
                    writer.WriteEndElement();
                }));
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(method.Name + " fault: " + e.InnerException.Message);
                reply = Message.CreateMessage(request.Version, "http://www.w3.org/2005/08/addressing/soap/fault", new Body(writer =>
                {
                    writer.WriteStartElement("Fault", Soap);
                    writer.WriteStartElement("Code", Soap);
                    writer.WriteStartElement("Value", Soap);
                    writer.WriteQualifiedName("Sender", Soap);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteStartElement("Reason", Soap);
                    writer.WriteStartElement("Text", Soap);
                    writer.WriteAttributeString("xml", "lang", null, "en");
                    writer.WriteString(e.InnerException.Message);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }));
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        static string Show(object value)
        {
            if (value is object[] items)
                return "[" + string.Join(", ", items.Select(Show)) + "]";
            return value == null ? "null" : value.ToString();
        }

        class Body : BodyWriter
        {
            readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
