/*
 * Tests that DocReviewSettings profiles survive an XML round trip, find a field's locator, carry
 * their validation script through the store and paste steps, and check a new name before taking
 * it. Several tests change static state (LocatorsCollection.AllItems, the
 * DocReviewField.GetLocator event, Scripting.ScriptFolder) and put it back or delete it in finally
 * blocks. The assembly-wide DisableTestParallelization setting keeps other tests from running
 * against that shared state at the same time.
 */
using CEActDocReview.Settings;
using CEActExtraction.Settings;
using CECommon.Interfaces;
using CECommon.Settings;
using CEScripting;
using System;
using System.IO;
using System.Xml;

namespace CEActDocReview.Tests;

/// <summary>A profile saved and loaded as XML, its script, and a field's locator.</summary>
public class SettingsTests
{
    [Fact]
    public void ProfileSavedToXmlLoadsBackWithItsFieldsButNotDefaultOnes()
    {
        var locatorId = Guid.NewGuid();
        // Of the two fields, only the first comes back after loading; the second has only a name
        // and an id, and the test's name calls it a default field.
        var profile = new DocReviewSettings
        {
            Id = Guid.NewGuid(), Name = "Invoices", ProjectId = Guid.NewGuid(),
            InvalidDocReviewAction = InvalidDocReviewActions.SendToError, ProfileTag = "{Customer}", ProfileTagExtra = "extra",
            AllowUnclassifiedDocuments = true, IsTrainingOnlyMode = true, CloseBatchDialogLogic = CloseBatchDialogLogic.NoDialog,
            DocumentCaption1 = "one", DocumentCaption2 = "two", DocumentCaption3 = "three",
            DocReviewFields =
            [
                new DocReviewField { Id = Guid.NewGuid(), Name = "Invoice", IsConfirm = true, MinPages = 2, MaxPages = 5, MinConfidence = 70, MinSamples = 3, LocatorId = locatorId },
                new DocReviewField { Id = Guid.NewGuid(), Name = "Default" }
            ]
        };
        var xml = new XmlDocument();
        // SaveToXml returns an element but does not attach it, so it is appended as the root to
        // make DocumentElement available.
        xml.AppendChild(profile.SaveToXml(xml));

        var loaded = new DocReviewSettings();
        loaded.LoadFromXml(xml.DocumentElement, false);
        // Loading the same XML a second time still gives exactly one field (Assert.Single below),
        // so a repeated load does not add to the field list.
        loaded.LoadFromXml(xml.DocumentElement, false);

        // The root element is named with the full type name of the settings class.
        Assert.Equal("CEActDocReview.Settings.DocReviewSettings", xml.DocumentElement.Name);
        Assert.Equal((profile.Id, profile.Name, profile.ProjectId), (loaded.Id, loaded.Name, loaded.ProjectId));
        Assert.Equal(InvalidDocReviewActions.SendToError, loaded.InvalidDocReviewAction);
        Assert.Equal(CloseBatchDialogLogic.NoDialog, loaded.CloseBatchDialogLogic);
        Assert.Equal(("{Customer}", "extra", "one", "two", "three"),
            (loaded.ProfileTag, loaded.ProfileTagExtra, loaded.DocumentCaption1, loaded.DocumentCaption2, loaded.DocumentCaption3));
        Assert.True(loaded.AllowUnclassifiedDocuments && loaded.IsTrainingOnlyMode);
        var field = Assert.Single(loaded.DocReviewFields);
        var saved = profile.DocReviewFields[0];
        Assert.Equal((saved.Id, "Invoice", true, 2, 5, 70, 3, locatorId),
            (field.Id, field.Name, field.IsConfirm, field.MinPages, field.MaxPages, field.MinConfidence, field.MinSamples, field.LocatorId));
    }

    [Fact]
    public void LocatorComesFromAGetLocatorSubscriberFirstElseFromLocatorsCollection()
    {
        // The two locators share an Id but are different objects, so Assert.Same shows which
        // source answered.
        var stored = new DatabaseLocator { Id = Guid.NewGuid() };
        var handed = new DatabaseLocator { Id = stored.Id };
        LocatorsCollection.AllItems = [stored];
        var field = new DocReviewField { LocatorId = stored.Id };
        Func<Guid, ILocator> subscriber = id => id == handed.Id ? handed : null;

        // With no GetLocator subscriber, the locator comes from LocatorsCollection.AllItems.
        Assert.Same(stored, field.Locator);
        DocReviewField.GetLocator += subscriber;
        try
        {
            // A subscriber takes priority over the collection, even though the collection still
            // holds a locator with the same Id.
            Assert.Same(handed, field.Locator);
        }
        finally
        {
            DocReviewField.GetLocator -= subscriber;
            // Both are static, so they are put back here to keep other tests unaffected.
            LocatorsCollection.AllItems = [];
        }

        field.LocatorId = Guid.Empty;
        // Setting Guid.Empty is ignored, and the earlier id stays.
        Assert.Equal(stored.Id, field.LocatorId);
        field.Locator = null;
        // The collection is already empty here, so a null Locator reads back as null.
        Assert.Null(field.Locator);
    }

    [Fact]
    public void ProfileScriptTravelsWithItsPasteLogic()
    {
        const string folder = DocReviewSettings.FolderName;
        // ScriptFolder is static; each test points it at its own temporary directory.
        Scripting.ScriptFolder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            const string script = "public class Invoices : CEScriptObjects.ValidationScriptBase { }";
            Scripting.OverwriteDocument(folder, "Invoices", script);
            var profile = new DocReviewSettings { Name = "Invoices" };
            // StoreItems copies the profile's script, found by its Name, into StoredScript.
            profile.StoreItems();
            Assert.Equal(script, profile.StoredScript);

            profile.Name = "Credits";
            // AddWithNewName writes the stored script under the current Name, with the old class
            // name replaced: Invoices becomes Credits in the class declaration.
            profile.UpdateFromStored(RulePasteLogic.AddWithNewName);
            Assert.Equal(script.Replace("Invoices", "Credits"), Scripting.DocumentLoadAndGetText("Credits", folder));
            profile.Name = "Copies";
            // AddWithSameName writes the text unchanged under the new name.
            profile.UpdateFromStored(RulePasteLogic.AddWithSameName);
            Assert.Equal(script, Scripting.DocumentLoadAndGetText("Copies", folder));
            profile.StoredScript = "// overwritten";
            profile.UpdateFromStored(RulePasteLogic.Overwrite);
            profile.StoredScript = "// skipped";
            profile.UpdateFromStored(RulePasteLogic.Skip);
            // Overwrite replaced the Copies script, and Skip then left it as it was.
            Assert.Equal("// overwritten", Scripting.DocumentLoadAndGetText("Copies", folder));

            profile.UnStoreItems();
            profile.UpdateFromStored(RulePasteLogic.Overwrite);
            // After UnStoreItems, an Overwrite paste leaves no Copies script, so loading it
            // returns null.
            Assert.Null(Scripting.DocumentLoadAndGetText("Copies", folder));
        }
        finally
        {
            Directory.Delete(Scripting.ScriptFolder, true);
        }
    }

    [Fact]
    public void NameChangesOnlyToAFreeValidClassNameAndFieldsAreRemovedByExactName()
    {
        Scripting.ScriptFolder = Directory.CreateTempSubdirectory().FullName;
        try
        {
            // The existing Invoices script makes that name taken for the next checks.
            Scripting.OverwriteDocument(DocReviewSettings.FolderName, "Invoices", "");
            var profile = new DocReviewSettings { Name = "Credits", DocReviewFields = [new() { Name = "A" }, new() { Name = "B" }] };
            // Neither change is taken: INVOICES differs from the existing script only in case, and
            // 1st begins with a digit, so it is not a valid class name.
            profile.NameNoScriptUpdate = "INVOICES";
            profile.NameNoScriptUpdate = "1st";
            Assert.Equal("Credits", profile.Name);
            profile.NameNoScriptUpdate = "Orders";
            Assert.Equal("Orders", profile.Name);

            profile.RemoveDocumentField("B");
            Assert.Equal("A", Assert.Single(profile.DocReviewFields).Name);
            // Removal matches the exact name, so a lowercase a does not find field A, and the miss
            // throws.
            Assert.Throws<InvalidOperationException>(() => profile.RemoveDocumentField("a"));
        }
        finally
        {
            Directory.Delete(Scripting.ScriptFolder, true);
        }
    }
}
