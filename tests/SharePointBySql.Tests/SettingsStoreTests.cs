/*
 * Exercises the settings store kept in Settings.xml and Settings.xsd in isolated storage: insert,
 * read all, read by id, filter by element value, update and delete. It also checks that a
 * duplicate id and an unreadable data file are refused without changing the file. Each test first
 * removes the store files so it starts from an empty store.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using SharePointBySql;
using Xunit;

namespace SharePointBySql.Tests
{
    /// <summary>
    /// Test classes in one xUnit collection never run at the same time, which matters because they
    /// share the same isolated-storage files.
    /// </summary>
    [Collection("isolated store")]
    public class SettingsStoreTests
    {
        /// <summary>
        /// Each setting gets a new Guid as its Id, so ids never clash between tests or runs.
        /// </summary>
        static Setting<string> NewSetting(string value)
        {
            Setting<string> s = new Setting<string>(null);
            s.Id = Guid.NewGuid().ToString();
            s.Value = value;
            return s;
        }

        /// <summary>
        /// Deletes the data file and its schema only when present. GetFileNames with an exact name
        /// returns a match only if that file exists.
        /// </summary>
        internal static void RemoveStoreFiles()
        {
            var isf = Common.GetIsolateStorageFile();
            foreach (string f in new[] { "Settings.xml", "Settings.xsd" })
            {
                if (isf.GetFileNames(f).Length > 0) isf.DeleteFile(f);
            }
            isf.Close();
        }

        [Fact]
        public void InsertReadUpdateDeleteSettings()
        {
            RemoveStoreFiles();
            // With no data file, GetAll gives null rather than an empty list.
            Assert.Null(DAL_Setting<string>.GetAll());

            Setting<string> a = NewSetting("http://intranet/");
            Setting<string> b = NewSetting("http://teams/");
            DAL_Setting<string>.Insert(new List<Setting<string>> { a });
            DAL_Setting<string>.Insert(new List<Setting<string>> { b });

            // Two separate inserts both persist, and they read back in insertion order.
            Assert.Equal(new[] { "http://intranet/", "http://teams/" }, DAL_Setting<string>.GetAll().Select(s => s.Value).ToArray());
            Assert.Equal("http://teams/", DAL_Setting<string>.GetById(b.Id).GetValue());

            // One EQUAL filter on the Value element picks out the first setting only.
            ArrayList filters = new ArrayList { new XmlConnector.ElementFilter<string> { ElementName = "Value", ElementValue = "http://intranet/", ConditionType = XmlConnector.ElementFilterConditionType.EQUAL } };
            Assert.Equal(a.Id, DAL_Setting<string>.GetByElementFilters(filters, null).Single().Id);

            b.Value = "http://teams/hr/";
            DAL_Setting<string>.Update(new List<Setting<string>> { b });
            Assert.Equal("http://teams/hr/", DAL_Setting<string>.GetById(b.Id).Value);

            DAL_Setting<string>.Delete(new List<Setting<string>> { a });
            Setting<string> left = DAL_Setting<string>.GetAll().Single();
            Assert.Equal(b.Id, left.Id);
            Assert.Null(DAL_Setting<string>.GetById(a.Id));
        }

        [Fact]
        public void InsertingAnIdTwiceIsRefusedAndKeepsTheStore()
        {
            RemoveStoreFiles();
            Setting<string> a = NewSetting("http://intranet/");
            DAL_Setting<string>.Insert(new List<Setting<string>> { a });
            DAL_Setting<string>.Insert(new List<Setting<string>> { NewSetting("http://teams/") });

            // A repeated Id throws a plain Exception with this message, and the store still holds
            // its two settings.
            Exception ex = Assert.Throws<Exception>(() => DAL_Setting<string>.Insert(new List<Setting<string>> { a }));
            Assert.Equal("ERROR: Duplicate Id.", ex.Message);
            Assert.Equal(2, DAL_Setting<string>.GetAll().Count);

            // a data file that can't be read is neither hidden from the reader nor overwritten
            var isf = Common.GetIsolateStorageFile();
            Assert.False(ExtensionMethods.FileExists(isf, "Other.xml"));
            // Appending a single '<' leaves the XML unreadable. The file's length is taken before
            // and after the failing calls to show the insert did not rewrite it.
            using (var file = new IsolatedStorageFileStream("Settings.xml", FileMode.Append, isf)) file.WriteByte((byte)'<');
            Func<long> length = () => { using (var file = isf.OpenFile("Settings.xml", FileMode.Open)) return file.Length; };
            long before = length();
            Assert.ThrowsAny<Exception>(() => DAL_Setting<string>.GetAll());
            Assert.ThrowsAny<Exception>(() => DAL_Setting<string>.Insert(new List<Setting<string>> { NewSetting("http://other/") }));
            Assert.Equal(before, length());
            isf.Close();
        }
    }
}
