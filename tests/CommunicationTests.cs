/*
 * Tests of the upload and reply messages and the rules of their shared XML base.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Jaltedex.Communication;
using Xunit;

namespace Jaltedex.Tests
{
    public class CommunicationTests
    {
        [Fact]
        public void UploadIsWrittenWithEnumNamesAndReadBackIntact()
        {
            // This covers every field kind the upload has: scalars, text versions, a barcode blob,
            // and the lists.
            var upload = new PostDataBlob
            {
                SessionId = 12,
                ApplicationVersion = "2.1",
                ConfigFileVersion = "7",
                Version = "3",
                BarCodes = new BarcodesData("DL;V04;BC;1", 1)
            };
            upload.PanelMember.Add(new PanelMemberItem { Id = "name", Value = "Anna" });
            // Value is typed object, so this 42 has to come back as an int and not as text.
            upload.PanelMember.Add(new PanelMemberItem { Id = "age", Value = 42 });
            upload.ActionResults.Add(new ActionResult { Action = ClientActionType.GetBarcodes, Status = ActionStatus.Success });
            upload.RequestedParameters.Add(new Parameter { Number = 5, Value = 200 });

            var stream = new MemoryStream();
            // WriteTo leaves the stream usable, so the test can read the bytes and then rewind for
            // ReadFrom.
            upload.WriteTo(stream);
            // Decoding the bytes shows that the enums are written by name, not by number.
            string xml = Encoding.UTF8.GetString(stream.ToArray());
            Assert.Contains("<Action>GetBarcodes</Action>", xml);
            Assert.Contains("<Status>Success</Status>", xml);

            stream.Position = 0;
            var read = PostDataBlob.ReadFrom(stream);
            Assert.Equal(12, read.SessionId);
            Assert.Equal(new[] { "2.1", "7", "3" }, new[] { read.ApplicationVersion, read.ConfigFileVersion, read.Version });
            // Comparing boxed values checks both the contents and the types that were read back.
            Assert.Equal(new object[] { "Anna", 42 }, new[] { read.PanelMember[0].Value, read.PanelMember[1].Value });
            Assert.Equal("age", read.PanelMember[1].Id);
            Assert.Equal("DL;V04;BC;1", read.BarCodes.Blob);
            // Length 11 is the character count of the blob "DL;V04;BC;1", and Count keeps the 1
            // that was given.
            Assert.Equal(new[] { 11, 1 }, new[] { read.BarCodes.Length, read.BarCodes.Count });
            Assert.Equal(ClientActionType.GetBarcodes, read.ActionResults[0].Action);
            Assert.Equal(ActionStatus.Success, read.ActionResults[0].Status);
            Assert.Equal(new[] { 5, 200 }, new[] { read.RequestedParameters[0].Number, read.RequestedParameters[0].Value });
        }

        [Fact]
        public void ReplyWrittenByHandIsReadIntoItsFieldsAndLeavesTheStreamOpen()
        {
            // Lists of plain values use the serializer's default element names, int and string.
            const string xml = @"<ResponseDataBlob>
  <SessionId>12</SessionId>
  <ProgressBarValue>40</ProgressBarValue>
  <Errors><Error><Type>Warning</Type><Message>Unknown member</Message></Error></Errors>
  <RequiredActions><RequiredAction><Action>EmptyClicker</Action><Points>5</Points></RequiredAction></RequiredActions>
  <DateTime>2026-12-01T09:30:00</DateTime>
  <GetParameters><int>5</int><int>9</int></GetParameters>
  <SetParameters><Parameter><Number>5</Number><Value>200</Value></Parameter></SetParameters>
  <Messages><string>Thank you</string></Messages>
  <WebUrl>http://localhost/panel</WebUrl>
  <Config>mode=1</Config>
</ResponseDataBlob>";
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            var reply = ResponseDataBlob.ReadFrom(stream);

            // The stream is still readable after ReadFrom, which shows the reader did not dispose
            // it.
            Assert.True(stream.CanRead);
            Assert.Equal(new[] { 12, 40 }, new[] { reply.SessionId, reply.ProgressBarValue });
            Assert.Equal(new[] { "Warning", "Unknown member" }, new[] { reply.Errors[0].Type, reply.Errors[0].Message });
            Assert.Equal(ClientActionType.EmptyClicker, reply.RequiredActions[0].Action);
            Assert.Equal(5, reply.RequiredActions[0].Points);
            // A date with no offset is read back as the same wall-clock time.
            Assert.Equal(new DateTime(2026, 12, 1, 9, 30, 0), reply.DateTime);
            Assert.Equal(new[] { 5, 9 }, reply.GetParameters);
            Assert.Equal(new[] { 5, 200 }, new[] { reply.SetParameters[0].Number, reply.SetParameters[0].Value });
            Assert.Equal(new[] { "Thank you", "http://localhost/panel", "mode=1" }, new[] { reply.Messages[0], reply.WebUrl, reply.Config });
        }

        [Fact]
        public void ReadFromRefusesADtd()
        {
            // The internal entity would expand to x if DTDs were allowed.
            const string xml = "<!DOCTYPE ResponseDataBlob [<!ENTITY e \"x\">]><ResponseDataBlob><Config>&e;</Config></ResponseDataBlob>";
            var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml));
            var error = Assert.Throws<InvalidOperationException>(() => ResponseDataBlob.ReadFrom(stream));
            // The XmlReader refuses the DTD with an XmlException, and XmlSerializer wraps it in an
            // InvalidOperationException.
            Assert.IsType<XmlException>(error.InnerException);
        }

        [Fact]
        public void OnlyTheTextFieldTypesAreText()
        {
            // Only these three members of FieldType are checked.
            Assert.True(FieldType.Alphanumeric.IsText());
            Assert.True(FieldType.Password.IsText());
            Assert.False(FieldType.Date.IsText());
        }
    }
}
