// Stand-in for the maker's application server behind IKAcPautlWCF: answers each call from what it sent, one line printed a call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using KAcPautlBD.ServiceReference;

namespace KAcPautlWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class KAcPautlWCF : IKAcPautlWCF
    {
        static readonly Dictionary<string, object> Kept = new Dictionary<string, object>();
        bool logged;

        void Call(string operation, object argument)
        {
            Console.WriteLine(operation + " " + argument);
            if (!logged) throw new FaultException(operation + ": no hay sesión, llame primero a ProgramLogin");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string user = pDataIN[0] as string;
            Console.WriteLine("ProgramLogin " + user);
            logged = !string.IsNullOrEmpty(user);
            pDataOUT = logged ? new object[] { user } : new object[0];
            pStError = logged ? "" : "Debe indicar el usuario";
            return logged ? 0 : 1;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            Call("AS_ApplyUpdates", ProviderName);
            lock (Kept) Kept[ProviderName] = Delta;
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            Call("AS_GetRecords", ProviderName);
            object data;
            lock (Kept) Kept.TryGetValue(ProviderName, out data);
            RecsOut = data is object[] ? ((object[])data).Length : data == null ? 0 : 1;
            return data;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            Call("AS_DataRequest", ProviderName);
            return Data;
        }

        public object AS_GetProviderNames()
        {
            Call("AS_GetProviderNames", "");
            lock (Kept) return string.Join(",", Kept.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Call("AS_GetParams", ProviderName);
            return OwnerData;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            Call("AS_RowRequest", ProviderName);
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName + " " + CommandText);
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            Call("Generic", pDataIN[0]);
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Call("BuscarFechaServidor", "");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + " " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", pDataIN[0]);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", pDataIN[0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Call("EjecutarSQL", pDataIN[0]);
            pDataOUT = pDataIN;
            pStError = "";
            return 0;
        }
    }

    // Mono ignores [ServiceKnownType(typeof(object[]))] on the service side; this serializer knows object[].
    class KnownArrays : DataContractSerializerOperationBehavior
    {
        public KnownArrays(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(new[] { typeof(object[]) }));
        }
    }

    // Mono's own fault hides the message, has no RelatesTo and an empty code that it can't write, so the client never matches it to its request.
    class Faults : IErrorHandler
    {
        public bool HandleError(Exception error)
        {
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (OperationContext.Current == null) return;
            fault = Message.CreateMessage(version, MessageFault.CreateFault(new FaultCode("Sender"), error.Message), "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }

    // Mono's net.tcp can't take the client's TLS upgrade: this front takes it with the server's certificate
    // and hands the session, once unwrapped, to the service on an inner loopback port.
    static class TlsFront
    {
        public static void Serve(TcpClient client, X509Certificate2 certificate, int inner)
        {
            using (client)
            using (TcpClient service = new TcpClient("localhost", inner))
            {
                Stream stream = client.GetStream();
                MemoryStream preamble = new MemoryStream();
                Copy(stream, preamble, 6);                      // version, mode and the via's record type
                Copy(stream, preamble, Size(stream, preamble)); // via
                Copy(stream, preamble, 2);                      // encoding
                if (stream.ReadByte() != 0x09) return;          // no upgrade request: refused, this server wants TLS
                Copy(stream, new MemoryStream(), Size(stream, new MemoryStream())); // application/ssl-tls
                stream.WriteByte(0x0A);
                SslStream tls = new SslStream(stream);
                tls.AuthenticateAsServer(certificate);
                Stream inside = service.GetStream();
                preamble.WriteTo(inside);
                new Thread(() => { Pump(inside, tls); client.Close(); }).Start();
                Pump(tls, inside);
            }
        }

        static int Size(Stream from, MemoryStream to)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = from.ReadByte();
                if (b < 0) throw new EndOfStreamException();
                to.WriteByte((byte)b);
                size |= (b & 0x7F) << shift;
                if (b < 0x80) return size;
            }
        }

        static void Copy(Stream from, MemoryStream to, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0, n; read < count; read += n)
            {
                n = from.Read(buffer, read, count - read);
                if (n == 0) throw new EndOfStreamException();
            }
            to.Write(buffer, 0, count);
        }

        static void Pump(Stream from, Stream to)
        {
            try { from.CopyTo(to); } catch (Exception) { }
        }
    }

    static class Program
    {
        // KAcPautlWCF.exe PORT PFX: the PKCS#12 file of the server's certificate, without a password
        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int inner = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string address = "net.tcp://localhost:" + args[0] + "/IKAcPautlWCF";
            ServiceHost host = new ServiceHost(typeof(KAcPautlWCF));
            ServiceEndpoint endpoint = host.AddServiceEndpoint(typeof(IKAcPautlWCF), new NetTcpBinding(SecurityMode.None), address,
                new Uri("net.tcp://localhost:" + inner + "/IKAcPautlWCF"));
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArrays(operation));
            }
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers) dispatcher.ErrorHandlers.Add(new Faults());
            X509Certificate2 certificate = new X509Certificate2(args[1], "");
            listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("KAcPautlWCF listening at " + address + " (TLS, " + certificate.Subject + ")");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                // a client that leaves early or refuses the certificate ends only its own connection
                new Thread(() => { try { TlsFront.Serve(client, certificate, inner); } catch (Exception) { } }).Start();
            }
        }
    }
}
