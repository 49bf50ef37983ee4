// Stand-in for the OSC library behind OscMessage, OscOut and OscIn: OSC 1.0 messages with string,
// int32 and true/false arguments, sent and received over UDP.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

public class OscMessage
{
    public string address;
    public readonly List<object> args = new List<object>();

    public void Add(string value) => args.Add(value);
    public void Add(int value) => args.Add(value);
    public void Add(bool value) => args.Add(value);
    public void Clear() => args.Clear();

    public byte[] ToBytes()
    {
        var data = new List<byte>();
        AddString(data, address);
        AddString(data, "," + string.Concat(args.Select(a => a is string ? "s" : a is int ? "i" : (bool)a ? "T" : "F")));
        foreach (var arg in args)
        {
            if (arg is string text)
                AddString(data, text);
            else if (arg is int number)
                data.AddRange(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(number)));
        }
        return data.ToArray();
    }

    // An OSC string is UTF-8, ended by a zero and padded with zeros to a multiple of four bytes.
    static void AddString(List<byte> data, string text)
    {
        data.AddRange(Encoding.UTF8.GetBytes(text));
        do data.Add(0); while (data.Count % 4 != 0);
    }

    public static OscMessage FromBytes(byte[] data)
    {
        int position = 0;
        var message = new OscMessage { address = ReadString(data, ref position) };
        // Any tag but s and i is read as a boolean, true only for T, and consumes no bytes. OSC
        // 1.0 gives f and b data of their own.
        foreach (char tag in ReadString(data, ref position).Substring(1))
        {
            if (tag == 's')
                message.args.Add(ReadString(data, ref position));
            else if (tag == 'i')
            {
                message.args.Add(IPAddress.NetworkToHostOrder(BitConverter.ToInt32(data, position)));
                position += 4;
            }
            else
                message.args.Add(tag == 'T');
        }
        return message;
    }

    static string ReadString(byte[] data, ref int position)
    {
        int end = Array.IndexOf(data, (byte)0, position);
        string text = Encoding.UTF8.GetString(data, position, end - position);
        position = (end + 4) & ~3;
        return text;
    }
}

public class OscOut : MonoBehaviour
{
    UdpClient udp;
    IPEndPoint target;

    public void Open(int port, string ip)
    {
        udp ??= new UdpClient();
        target = new IPEndPoint(IPAddress.Parse(ip), port);
    }

    public void Send(OscMessage message)
    {
        byte[] data = message.ToBytes();
        udp.Send(data, data.Length, target);
    }

    void OnDisable()
    {
        udp?.Close();
        udp = null;
    }
}

public class OscIn : MonoBehaviour
{
    UdpClient udp;
    readonly Dictionary<string, Action<OscMessage>> handlers = new Dictionary<string, Action<OscMessage>>();

    public void Open(int port) => udp = new UdpClient(port);

    public void Map(string address, Action<OscMessage> handler) => handlers[address] = handler;

    // Hands each message that has come in to the handler mapped to its address.
    void Update()
    {
        IPEndPoint sender = null;
        while (udp != null && udp.Available > 0)
        {
            var message = OscMessage.FromBytes(udp.Receive(ref sender));
            if (handlers.TryGetValue(message.address, out var handler))
                handler(message);
        }
    }

    void OnDisable()
    {
        udp?.Close();
        udp = null;
    }
}
