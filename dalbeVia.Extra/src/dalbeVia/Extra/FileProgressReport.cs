/*
 * Holds one progress snapshot of a download as a mutable value type whose record-style members are
 * written out by hand. The constructor parameters seed four properties, and equality, hashing,
 * text output and deconstruction all read those same four properties. Two reports are equal only
 * when all four values match.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace dalbeVia.Extra
{
    /// <summary>
    /// Each parameter only initialises the property of the same name, so members below see any
    /// later assignment made through the setters.
    /// </summary>
    public struct FileProgressReport(FileDownload Download, long BytesReceived, long BytesTotal, bool IsCancelled) :
            IEquatable<FileProgressReport>
    {
        public readonly override string ToString()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append("FileProgressReport");
            builder.Append(" { ");
            // PrintMembers always returns true, so a space always comes before the closing brace,
            // giving text like FileProgressReport { Download = ..., BytesReceived = 512,
            // BytesTotal = 1024, IsCancelled = False }.
            if (PrintMembers(builder))
            {
                builder.Append(' ');
            }

            builder.Append('}');

            return builder.ToString();
        }


        readonly bool PrintMembers(System.Text.StringBuilder builder)
        {
            builder.Append("Download = ");
            // This resolves to the object overload, so the text written is Download's own ToString
            // output.
            builder.Append(Download);
            builder.Append(", BytesReceived = ");
            builder.Append(BytesReceived.ToString());
            builder.Append(", BytesTotal = ");
            builder.Append(BytesTotal.ToString());
            builder.Append(", IsCancelled = ");
            builder.Append(IsCancelled.ToString());
            return true;
        }
        public static bool operator !=(FileProgressReport left, FileProgressReport right)
        {
            return !(left == right);
        }
        public static bool operator ==(FileProgressReport left, FileProgressReport right)
        {
            return left.Equals(right);
        }
        public override readonly int GetHashCode()
        {
            // Each step multiplies the running total by the same constant before adding the next
            // field's hash, so swapping BytesReceived and BytesTotal generally changes the result.
            return ((EqualityComparer<FileDownload>.Default.GetHashCode(Download) * -1521134295 +
                EqualityComparer<long>.Default.GetHashCode(BytesReceived)) * -1521134295 +
                EqualityComparer<long>.Default.GetHashCode(BytesTotal)) * -1521134295 +
                EqualityComparer<bool>.Default.GetHashCode(IsCancelled);
        }
        /// <summary>
        /// Gets or sets the Download.
        /// </summary>
        public FileDownload Download { readonly get; set; } = Download;
        /// <summary>
        /// Gets or sets the BytesReceived.
        /// </summary>
        public long BytesReceived { readonly get; set; } = BytesReceived;
        /// <summary>
        /// Gets or sets the BytesTotal.
        /// </summary>
        public long BytesTotal { readonly get; set; } = BytesTotal;
        /// <summary>
        /// Gets or sets the IsCancelled.
        /// </summary>
        public bool IsCancelled { readonly get; set; } = IsCancelled;

        public override readonly bool Equals(object obj)
        {
            // Null or any other type gives false before the fields are compared.
            return obj is FileProgressReport report && Equals(report);
        }

        public readonly bool Equals(FileProgressReport other)
        {
            return EqualityComparer<FileDownload>.Default.Equals(Download, other.Download) &&
                EqualityComparer<long>.Default.Equals(BytesReceived, other.BytesReceived) &&
                EqualityComparer<long>.Default.Equals(BytesTotal, other.BytesTotal) &&
                EqualityComparer<bool>.Default.Equals(IsCancelled, other.IsCancelled);
        }

        /// <summary>
        /// Allows positional deconstruction, such as var (d, received, total, cancelled) = report;
        /// </summary>
        public readonly void Deconstruct(out FileDownload Download, out long BytesReceived, out long BytesTotal, out bool IsCancelled)
        {
            Download = this.Download;
            BytesReceived = this.BytesReceived;
            BytesTotal = this.BytesTotal;
            IsCancelled = this.IsCancelled;
        }
    }
}
