/*
 * Plain data holders for documents: TDocument groups a channel, reference id, number, custom date
 * and a list of TFile entries, each keeping its bytes in a nested TContent. TDocBoxDocument adds
 * an id, created and modified times and a status, and its extended subclass also carries files and
 * named TData entries.
 */
using System;
using System.Collections.Generic;

namespace DocBox
{
    internal class TFile
    {
        public class TContent
        {
            public byte[] Data;
        }

        public TFile()
        {
            // Content is created here so callers can set Content.Data directly; Data itself starts
            // null.
            this.Content = new TContent();
        }

        public TContent Content;
        public string Filename;
        public FileType Type;
    }

    internal class TDocument
    {
        public TDocument()
        {
            this.Files = new List<TFile>();
            // CustomDate defaults to local time at construction, not UTC.
            DateTime dateTime = DateTime.Now;
            this.CustomDate = dateTime;
        }

        public Channel Channel;
        public string DocumentReferenceId;
        public string DocumentNumber;
        public DateTime CustomDate;
        public List<TFile> Files;
    }

    internal class TDocBoxDocument
    {
        public string DocBoxId;
        public string DocumentReferenceId;
        public string DocumentNumber;
        public DateTime Created;
        public DateTime Modified;
        public DateTime CustomDate;
        public Status Status;
        public Channel Channel;
    }

    internal class TData
    {
        public string Name;
        public string Title;
        public string Value;
        public DateTime Created;
        public DateTime Modified;
    }

    internal class TDocBoxDocumentExtended : TDocBoxDocument
    {
        /// <summary>
        /// Unlike TDocument, neither list is created here, so both stay null until assigned.
        /// </summary>
        public List<TFile> Files;
        public List<TData> Data;
    }
}
