using CEActDocReview.Settings;
using CEActExtraction.Settings;
using CECommon.Interfaces;
using System;
using System.Xml;

namespace CEActDocReview.Tests;

/// <summary>Jobs 10 and 12: a profile saved and loaded as XML, and a field's locator.</summary>
public class SettingsTests
{
    [Fact]
    public void ProfileSavedToXmlLoadsBackWithItsFieldsButNotDefaultOnes()
    {
        var locatorId = Guid.NewGuid();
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
        xml.AppendChild(profile.SaveToXml(xml));

        var loaded = new DocReviewSettings();
        loaded.LoadFromXml(xml.DocumentElement, false);
        loaded.LoadFromXml(xml.DocumentElement, false);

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
        var stored = new DatabaseLocator { Id = Guid.NewGuid() };
        var handed = new DatabaseLocator { Id = stored.Id };
        LocatorsCollection.AllItems = [stored];
        var field = new DocReviewField { LocatorId = stored.Id };
        Func<Guid, ILocator> subscriber = id => id == handed.Id ? handed : null;

        Assert.Same(stored, field.Locator);
        DocReviewField.GetLocator += subscriber;
        try
        {
            Assert.Same(handed, field.Locator);
        }
        finally
        {
            DocReviewField.GetLocator -= subscriber;
            LocatorsCollection.AllItems = [];
        }

        field.LocatorId = Guid.Empty;
        Assert.Equal(stored.Id, field.LocatorId);
        field.Locator = null;
        Assert.Null(field.Locator);
    }
}
