using System;
using System.Configuration;
using Azure.Storage.Blobs;
using Valdefen.TalbeNo.Core;

namespace Valdefen.TalbeNo.Tests
{
    /// <summary>
    /// The blob container that Core reads, as App.config names it, for the tests to publish into.
    /// </summary>
    internal static class Storage
    {
        public static BlobContainerClient Container { get; } = CreateContainer();

        private static BlobContainerClient CreateContainer()
        {
            var container = new BlobContainerClient(ConfigurationManager.AppSettings["BlobConnectionString"], "software");
            container.CreateIfNotExists();
            return container;
        }

        public static void Publish(string blobName, string content)
        {
            Container.GetBlobClient(blobName).Upload(BinaryData.FromString(content), true);
        }

        /// <summary>
        /// A software of its own for each test, so that runs against the same storage don't meet.
        /// </summary>
        public static Software NewSoftware(SoftwareType type)
        {
            var name = type + Guid.NewGuid().ToString("N");
            return new Software { Name = name, SoftwareName = name + " Suite", Type = type };
        }
    }
}
