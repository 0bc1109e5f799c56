/*
 * Turns branding contact data into item lists for three pull-up buttons: contact details, support
 * channels and social links. Each public getter checks its own show flag on the stored model and
 * returns an empty list when that flag is off. Otherwise it adds one item for each field that is
 * not null, empty or whitespace, in a fixed order. Text items show a bold label followed by
 * regular text, and image items pair a label with an icon and an optional link, all with the same
 * padding. Lists are rebuilt on every call, so changes to the model appear the next time a getter
 * runs.
 */
using System.Collections.Generic;
using AppKit;
using Application.Models;
using Presentation.Mac.Controls.PullUpButtonControl.Models;

namespace Presentation.Mac.Helpers
{
    public class PullUpCollectionProcessor
    {
        /// <summary>
        /// The model is read on every getter call and is not checked for null in the constructor,
        /// so it must be set before any getter is used.
        /// </summary>
        readonly BrandingContactInformationModel _contactInfoModel;

        public PullUpCollectionProcessor(BrandingContactInformationModel contactInfoModel)
        {
            _contactInfoModel = contactInfoModel;
        }

        public List<IPullUpButtonCollectionItemModel> GetContactCollection()
        {
            var contactPullUpButtonCollection = new List<IPullUpButtonCollectionItemModel>();

            if (!_contactInfoModel.ShouldShowContact)
                return contactPullUpButtonCollection;

            // ContactInfo has no label and may wrap to 12 lines, Address to 2, and the remaining
            // fields to the default of 1. For example, with only City and Country filled, the list
            // holds two items, City then Country.
            if (!string.IsNullOrWhiteSpace(_contactInfoModel.ContactInfo))
                contactPullUpButtonCollection.Add(
                    ConstructPullUpButtonCollectionTextItemModel(string.Empty, _contactInfoModel.ContactInfo, new NSEdgeInsets(6, 14, 6, 14), 12));

            if (!string.IsNullOrWhiteSpace(_contactInfoModel.Address))
                contactPullUpButtonCollection.Add(
                    ConstructPullUpButtonCollectionTextItemModel("Address: ", _contactInfoModel.Address, new NSEdgeInsets(6, 14, 6, 14), 2));

            if (!string.IsNullOrWhiteSpace(_contactInfoModel.City))
                contactPullUpButtonCollection.Add(
                    ConstructPullUpButtonCollectionTextItemModel("City: ", _contactInfoModel.City, new NSEdgeInsets(6, 14, 6, 14)));

            if (!string.IsNullOrWhiteSpace(_contactInfoModel.State))
                contactPullUpButtonCollection.Add(
                    ConstructPullUpButtonCollectionTextItemModel("State: ", _contactInfoModel.State, new NSEdgeInsets(6, 14, 6, 14)));

            if (!string.IsNullOrWhiteSpace(_contactInfoModel.ZipCode))
                contactPullUpButtonCollection.Add(
                    ConstructPullUpButtonCollectionTextItemModel("Zip Code: ", _contactInfoModel.ZipCode, new NSEdgeInsets(6, 14, 6, 14)));

            if (!string.IsNullOrWhiteSpace(_contactInfoModel.Country))
                contactPullUpButtonCollection.Add(
                    ConstructPullUpButtonCollectionTextItemModel("Country: ", _contactInfoModel.Country, new NSEdgeInsets(6, 14, 6, 14)));

            return contactPullUpButtonCollection;
        }

        /// <summary>
        /// Builds the text as the prefix in bold 14 point followed by the main text in regular 14
        /// point, both in DarkText; a null prefix becomes an empty string so that only the main
        /// text shows.
        /// </summary>
        PullUpButtonCollectionTextItemModel ConstructPullUpButtonCollectionTextItemModel(
            string prefixText, string mainText, NSEdgeInsets padding, int numberOfLines = 1)
        {
            return new PullUpButtonCollectionTextItemModel
            {
                AttributedText = new AttributedStringHelper()
                    .Add(prefixText ?? "", DesignHelper.Colors.DarkText, DesignHelper.Font.CTIBMPlexSans(FontType.Bold, 14))
                    .Add(mainText, DesignHelper.Colors.DarkText, DesignHelper.Font.CTIBMPlexSans(FontType.Regular, 14))
                    .Build(),
                Padding = padding,
                NumberOfLines = numberOfLines
            };
        }

        public List<IPullUpButtonCollectionItemModel> GetSupportCollection()
        {
            var supportPullUpButtonCollection = new List<IPullUpButtonCollectionItemModel>();

            if (!_contactInfoModel.ShouldShowSupport)
                return supportPullUpButtonCollection;

            // Phone and email items get an empty link and show their own value as text; the
            // website item uses its address as both text and link.
            if (!string.IsNullOrWhiteSpace(_contactInfoModel.PhoneNumber))
                supportPullUpButtonCollection.Add(
                    ConstructPullUpButtonCollectionImageItemModel(_contactInfoModel.PhoneNumber, DesignHelper.Images.Phone, ""));

            if (!string.IsNullOrWhiteSpace(_contactInfoModel.EmailAddress))
                supportPullUpButtonCollection.Add(
                    ConstructPullUpButtonCollectionImageItemModel(_contactInfoModel.EmailAddress, DesignHelper.Images.Mail, ""));

            if (!string.IsNullOrWhiteSpace(_contactInfoModel.Website))
                supportPullUpButtonCollection.Add(
                    ConstructPullUpButtonCollectionImageItemModel(_contactInfoModel.Website, DesignHelper.Images.Web, _contactInfoModel.Website));

            return supportPullUpButtonCollection;
        }

        public List<IPullUpButtonCollectionItemModel> GetConnectWithUsCollection()
        {
            var connectPullUpButtonCollection = new List<IPullUpButtonCollectionItemModel>();

            if (!_contactInfoModel.ShouldShowConnect)
                return connectPullUpButtonCollection;

            // Labels are fixed strings and only the links come from the model, so any filled link
            // always appears under its network's name.
            if (!string.IsNullOrWhiteSpace(_contactInfoModel.FacebookLink))
                connectPullUpButtonCollection.Add(
                    ConstructPullUpButtonCollectionImageItemModel("Facebook", DesignHelper.Images.Facebook, _contactInfoModel.FacebookLink));

            if (!string.IsNullOrWhiteSpace(_contactInfoModel.TwitterLink))
                connectPullUpButtonCollection.Add(
                    ConstructPullUpButtonCollectionImageItemModel("Twitter", DesignHelper.Images.Twitter, _contactInfoModel.TwitterLink));

            if (!string.IsNullOrWhiteSpace(_contactInfoModel.YoutubeLink))
                connectPullUpButtonCollection.Add(
                    ConstructPullUpButtonCollectionImageItemModel("Youtube", DesignHelper.Images.Youtube, _contactInfoModel.YoutubeLink));

            if (!string.IsNullOrWhiteSpace(_contactInfoModel.LinkedinLink))
                connectPullUpButtonCollection.Add(
                    ConstructPullUpButtonCollectionImageItemModel("LinkedIn", DesignHelper.Images.Linkedin, _contactInfoModel.LinkedinLink));

            return connectPullUpButtonCollection;
        }

        /// <summary>
        /// Image items always use insets of 6 above and below and 14 at the sides, the same as
        /// every text item; the link defaults to an empty string.
        /// </summary>
        PullUpButtonCollectionImageItemModel ConstructPullUpButtonCollectionImageItemModel(string text, NSImage image, string link = "")
        {
            return new PullUpButtonCollectionImageItemModel
            {
                Text = text,
                Link = link,
                Image = image,
                Padding = new NSEdgeInsets(6, 14, 6, 14)
            };
        }
    }
}
