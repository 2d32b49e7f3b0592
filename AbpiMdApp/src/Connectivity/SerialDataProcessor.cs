/*
 * Reads a SerialPort on a background thread and raises DataReceived for each line. Start launches
 * DoJob and sets a 10 s ReadTimeout; Stop clears the flag that DoJob checks between passes. The
 * static AbpiMdDevice.SoftwareVersion picks the mode: "0.00" assembles lines byte by byte,
 * anything else reads whole lines once bytes are waiting. shouldPause lets another thread, such as
 * AbpiMdConnector.Ping, read replies itself while the loop spins.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Windows;

namespace AbpiMdApp.Connectivity
{
    public class SerialDataProcessor
    {
        public virtual event StringHandler DataReceived;
        public virtual event EventHandler Error;
        
        /// <summary>
        /// volatile so the spinning loop sees another thread clear it.
        /// </summary>
        public volatile bool shouldPause;

        private readonly SerialPort serialPort;
        private Thread worker;
        private bool _working = false;
        private readonly List<byte> buffer = new List<byte>();
        /// <summary>
        /// Every line read in line mode is appended here.
        /// </summary>
        public List<string> buffstr = new List<string>();

        public SerialDataProcessor(SerialPort port)
        {
            serialPort = port;
        }

        public virtual void Open()
        {
            serialPort.Open();
        }

        public virtual void Start()
        {
            if (!_working)
            {
                _working = true;
                worker = new Thread(DoJob);
                worker.IsBackground = true;
                worker.Start();
                serialPort.ReadTimeout = 10000;
            }
        }

        public virtual void Stop()
        {
            _working = false;
        }

        public virtual void Close()
        {
            if (serialPort.IsOpen)
            {
                serialPort.Close();
            }
        }

        public virtual void DoJob()
        {
            while (_working)
            {
                try
                {
                    // Bytes are collected up to LF (10) and decoded with code page 1250.
                    if (AbpiMdDevice.SoftwareVersion.Equals("0.00"))
                    {
                        byte b = (byte)serialPort.ReadByte();
                        buffer.Add(b);
                        if (b == 10)
                        {
                            byte[] arr = buffer.ToArray();
                            buffer.Clear();
                            DataReceived(Encoding.GetEncoding(1250).GetString(arr));
                        }
                    }
                    else
                    {
                        while(shouldPause);
                        // Polling every 25 ms keeps ReadLine from blocking while nothing is
                        // pending.
                        if (serialPort.BytesToRead > 0)
                        {
                            string res = serialPort.ReadLine();
                            buffstr.Add(res);
                            DataReceived(res);
                        }
                        else
                        {
                            Thread.Sleep(25);
                        }
                    }

                }
                catch (InvalidOperationException ex)
                {
                    // The port throws this once closed, which ends the loop; Error is raised once
                    // because the flag is cleared first.
                    if (_working)
                    {
                        _working = false;
                        Error(this, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    // Other errors drop buffered input and raise Error, but the loop keeps
                    // running.
                    if (_working)
                    {
                        try
                        {
                            serialPort.DiscardInBuffer();
                        }
                        catch { }

                        Error(this, EventArgs.Empty);
                    }
                }
            }
        }
    }
}
