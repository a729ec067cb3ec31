/*
 * Shows a dialog that resolves a conflict between two contacts: the source on the left, the target
 * on the right, each listed as property/value rows grouped by kind. The user can copy selected
 * source rows, and optionally the source photo, into the target. The user can also delete target
 * rows or restore the starting state. Each edit changes both the target list and the ContactPerson
 * stored in that list's Tag, which is the same object as the caller's TagData. A deep copy of the
 * arguments, taken before anything is loaded, is what Restore reloads from. The Add, Cover and
 * Skip buttons write the user's choice and the checkbox flag into the caller's arguments object
 * and close the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PriviZo.Mobile.iPhone;
using PriviZo.Windows.Forms;
using PriviZo.Windows.Controls;
using PriviZo.SDK.Utility;

namespace PriviZo.Functions.WebBackup
{
    public partial class MergeForm : ndGuiBaseForm
    {
        /// <summary>
        /// Device handle, used only to reach the address book's label-to-text mapping in GetLabel.
        /// </summary>
        private iPhoneInterface ndMobile;
        /// <summary>
        /// Untouched deep copy of the arguments as they were at construction. Restore clones it
        /// again rather than handing it out, so it stays unchanged and can be restored any number
        /// of times.
        /// </summary>
        private DataConflictEventArgs args_backup;
        /// <summary>
        /// The caller's own arguments object. LoadData repoints its SrcData and TagData, and the
        /// closing buttons write the result into it.
        /// </summary>
        private DataConflictEventArgs args_ref;

        public MergeForm(iPhoneInterface iphone, DataConflictEventArgs args, ResourceInterface iResource)
        {
            ndMobile = iphone;
            ndResource = iResource;
            args_ref = args;
            
            // The copy must be taken before LoadData runs, because later edits change the target
            // contact that args refers to.
            this.args_backup = (DataConflictEventArgs)Common.DeepClone(args);
            InitializeComponent();

            // Runs after InitializeComponent because it fills controls that only exist from then
            // on.
            this.LoadData(args);
        }

        protected override void InitControls()
        {
            base.InitControls();
        }

        protected override void SetSkinInterface()
        {
            base.SetSkinInterface();

            // The three list-editing buttons get the title-button skin; the three closing decision
            // buttons below get the bottom-button skin.
            base.SetTitleButtonSkin(this.nd_btn_Move);
            base.SetTitleButtonSkin(this.nd_btn_Restore);
            base.SetTitleButtonSkin(this.nd_btn_Delete);

            base.SetBottomButtonSkin(this.nd_btn_Add);
            base.SetBottomButtonSkin(this.nd_btn_Cover);
            base.SetBottomButtonSkin(this.nd_btn_Skip);
        }

        protected override void SetInterface()
        {
            base.SetInterface();

            // Replaces the '#' placeholder texts set in the designer with localized strings.
            // LoadData also sets the title to the source contact's name.
            this.Text = ndResource.Language.GetString("Common.Form.Merge");

            this.nd_btn_Restore.Text = ndResource.Language.GetString("Common.Button.Restore");
            this.nd_btn_Delete.Text = ndResource.Language.GetString("AddressBook.Button.DeleteAttribute");

            this.nd_btn_Add.Text = ndResource.Language.GetString("Common.Button.AddConnect");
            this.nd_btn_Cover.Text = ndResource.Language.GetString("Common.Button.Cover");
            this.nd_btn_Skip.Text = ndResource.Language.GetString("Common.Button.Skip");

            this.lblSource.Text = ndResource.Language.GetString("AddressBook.Label.SourceData");
            this.lblTarget.Text = ndResource.Language.GetString("AddressBook.Label.TargetData");
            this.cbDoNotBother.Text = ndResource.Language.GetString("Common.Label.NoInfo");
        }

        #region 数据设置
        /// <summary>
        /// On the first call args is args_ref itself, so the two assignments change nothing. When
        /// Restore calls with a fresh clone, they point args_ref at the clone's contacts, so later
        /// edits and the closing result use those objects.
        /// </summary>
        private void LoadData(DataConflictEventArgs args)
        {
            args_ref.SrcData = args.SrcData;
            args_ref.TagData = args.TagData;

            this.Text = args.SrcData.ToString();

            this.pb_Source_Photo.PictureImage = this.GetPhoto(args.SrcData);
            // With no picture the source photo cannot be clicked or checked, so Move never copies
            // an empty image.
            this.pb_Source_Photo.Enabled = (this.pb_Source_Photo.PictureImage != null);
            this.lbl_Source_Name.Text = args.SrcData.ToString();
            this.SetDataSource(lv_Source_Contact, args.SrcData);

            // The target photo is only shown as a background image. Its data lives on the contact
            // and is changed through SetPhoto.
            this.pb_Target_Photo.BackgroundImage = this.GetPhoto(args.TagData);
            this.lbl_Target_Name.Text = args.TagData.ToString();
            this.SetDataSource(lv_Target_Contact, args.TagData);
        }

        /// <summary>
        /// Clear removes all rows and columns, so both lists can be rebuilt from scratch on
        /// Restore. The contact is stored in lv.Tag at the end, and that is where the move and
        /// delete handlers read and edit it.
        /// </summary>
        private void SetDataSource(ListView lv, ContactPerson person)
        {
            lv.Clear();

            ColumnHeader clmProperty = lv.Columns.Add("property", ndResource.Language.GetString("AddressBook.Columns.Property"));
            // Splits the width minus 20 between two columns. For the designer's width of 348 that
            // gives 164 for the property column and 162 for the value column.
            clmProperty.Width = (lv.Width - 20) / 2;

            ColumnHeader clmValue = lv.Columns.Add("value", ndResource.Language.GetString("AddressBook.Columns.Value"));
            clmValue.Width = (lv.Width - 20) / 2 - 2;

            string baseInfo = ndResource.Language.GetString("AddressBook.Columns.BaseInfo");
            // Each basic field becomes a row only when it has a value. The row's Name is a fixed
            // key that SetTargetInfo and DeleteInfo switch on, and its Tag is the raw value.
            if (!string.IsNullOrEmpty(person.GroupName))
            {
                lv.Items.Add(this.CreateItem(ndResource.Language.GetString("AddressBook.Rows.GroupName"),
                     person.GroupName, this.GetGroup(lv, "BaseInfo", baseInfo, 0), person.GroupName)
                    ).Name = "GroupName";
            }

            if (!string.IsNullOrEmpty(person.Organization))
            {
                lv.Items.Add(this.CreateItem(ndResource.Language.GetString("AddressBook.Rows.Organization"),
                     person.Organization, this.GetGroup(lv, "BaseInfo", baseInfo, 0), person.Organization)
                    ).Name = "Organization";
            }

            if (!string.IsNullOrEmpty(person.Department))
            {
                lv.Items.Add(this.CreateItem(ndResource.Language.GetString("AddressBook.Rows.Department"),
                     person.Department, this.GetGroup(lv, "BaseInfo", baseInfo, 0), person.Department)
                    ).Name = "Department";
            }

            if (!string.IsNullOrEmpty(person.JobTitle))
            {
                lv.Items.Add(this.CreateItem(ndResource.Language.GetString("AddressBook.Rows.JobTitle"),
                     person.JobTitle, this.GetGroup(lv, "BaseInfo", baseInfo, 0), person.JobTitle)
                    ).Name = "JobTitle";
            }

            if (!string.IsNullOrEmpty(person.Prefix))
            {
                lv.Items.Add(this.CreateItem(ndResource.Language.GetString("AddressBook.Rows.Prefix"),
                     person.Prefix, this.GetGroup(lv, "BaseInfo", baseInfo, 0), person.Prefix)
                    ).Name = "Prefix";
            }

            if (!string.IsNullOrEmpty(person.Suffix))
            {
                lv.Items.Add(this.CreateItem(ndResource.Language.GetString("AddressBook.Rows.Suffix"),
                     person.Suffix, this.GetGroup(lv, "BaseInfo", baseInfo, 0), person.Suffix)
                    ).Name = "Suffix";
            }

            if (!string.IsNullOrEmpty(person.NickName))
            {
                lv.Items.Add(this.CreateItem(ndResource.Language.GetString("AddressBook.Rows.NickName"),
                     person.NickName, this.GetGroup(lv, "BaseInfo", baseInfo, 0), person.NickName)
                    ).Name = "NickName";
            }

            // Shown as yyyy-MM-dd. SetTargetInfo parses this text back with DateTime.TryParse when
            // the row is moved.
            if (person.Birthday.HasValue)
            {
                lv.Items.Add(this.CreateItem(ndResource.Language.GetString("AddressBook.Rows.Birthday"),
                    person.Birthday.Value.ToString("yyyy-MM-dd"), this.GetGroup(lv, "BaseInfo", baseInfo, 0), person.Birthday)
                    ).Name = "Birthday";
            }

            if (person.PropertyList != null && person.PropertyList.Count > 0)
            {
                foreach (PropertyDTO item in person.PropertyList)
                {
                    // Property rows are named by UniqueId, which SetTargetProperty uses to detect
                    // duplicates and DeleteByUniqueId uses to remove them. The Tag is the
                    // PropertyDTO itself. Types not matched here get no row. The last GetGroup
                    // argument gives the group order: phone 1, email 2, home page 3, date 4,
                    // address 5.
                    switch (item.Property)
                    {
                        case PropertyTypes.TNET_PP_TELEPHONE:
                            lv.Items.Add(
                                this.CreateItem(this.GetLabel(item.LabelKey),
                                    item.ToString(),
                                    this.GetGroup(lv, "PhoneNumber", ndResource.Language.GetString("AddressBook.Rows.PhoneNumber"), 1),
                                    item)
                                ).Name = item.UniqueId;
                            break;

                        case PropertyTypes.TNET_PP_EMAIL:
                            lv.Items.Add(
                                this.CreateItem(this.GetLabel(item.LabelKey),
                                    item.ToString(),
                                    this.GetGroup(lv, "Email", ndResource.Language.GetString("AddressBook.Rows.Email"), 2),
                                    item)
                                ).Name = item.UniqueId;
                            break;

                        case PropertyTypes.TNET_PP_URL:
                            lv.Items.Add(
                                this.CreateItem(this.GetLabel(item.LabelKey),
                                    item.ToString(),
                                    this.GetGroup(lv, "HomePage", ndResource.Language.GetString("AddressBook.Rows.HomePage"), 3),
                                    item)
                                ).Name = item.UniqueId;
                            break;

                        case PropertyTypes.TNET_PP_DATETIME:
                            lv.Items.Add(
                                this.CreateItem(this.GetLabel(item.LabelKey),
                                    item.ToString(),
                                    this.GetGroup(lv, "Date", ndResource.Language.GetString("AddressBook.Rows.Date"), 4),
                                    item)
                                ).Name = item.UniqueId;
                            break;

                        case PropertyTypes.TNET_PP_ADDRESS:
                            lv.Items.Add(
                                this.CreateItem(this.GetLabel(item.LabelKey),
                                    item.ToString(),
                                    this.GetGroup(lv, "Address", ndResource.Language.GetString("AddressBook.Rows.Address"), 5),
                                    item)
                                ).Name = item.UniqueId;
                            break;
                    }
                }
            }

            lv.Tag = person;
        }

        private ListViewItem CreateItem(string property,string value,ListViewGroup group,object tag)
        {
            ListViewItem item = new ListViewItem(property);
            // The second column holds the value; the item's own text is the property label.
            item.SubItems.Add(new ListViewItem.ListViewSubItem()).Text = value;
            if (group != null)
            {
                item.Group = group;
            }
            item.Tag = tag;

            return item;
        }

        /// <summary>
        /// Returns the group with this key, creating it if needed. A new group is appended when
        /// index is beyond the current count and otherwise inserted at index, which keeps groups
        /// roughly in order. Example: with only BaseInfo present (count 1), Email with index 2 is
        /// appended at position 1. A later PhoneNumber with index 1 is inserted at 1, giving the
        /// order BaseInfo, PhoneNumber, Email.
        /// </summary>
        private ListViewGroup GetGroup(ListView lv,string groupKey,string groupText,int index)
        {
            if (lv.Groups[groupKey] == null)
            {
                if (index > lv.Groups.Count)
                {
                    return lv.Groups.Add(groupKey, groupText);
                }
                else
                {
                    lv.Groups.Insert(index, new ListViewGroup(groupKey, groupText));
                    return lv.Groups[groupKey];
                }
            }
            else
            {
                return lv.Groups[groupKey];
            }
        }

        private string GetLabel(string labelKey)
        {
            return AddressBookDB.GetInstance(ndMobile).LabelToTextMapping(labelKey);
        }

        /// <summary>
        /// Uses the first image present, in order: thumbnail, then photo, then source image.
        /// Returns null when the contact has none.
        /// </summary>
        private Image GetPhoto(ContactPerson person)
        {
            Image img = null;

            if (person.Photo_Thumbnail != null)
            {
                img = person.Photo_Thumbnail.Data;
            }
            else if (img == null && person.Photo != null)
            {
                img = person.Photo.Data;
            }
            else if (img == null && person.Phote_Src != null)
            {
                img = person.Phote_Src.Data;
            }

            return img;
        }

        /// <summary>
        /// Clearing the thumbnail and source image when a new photo is stored is needed because
        /// GetPhoto prefers the thumbnail. Without that step the old picture would still win. The
        /// stored bitmap is a clone, so it does not depend on the displayed image.
        /// </summary>
        private void SetPhoto(ContactPerson person,Image img)
        {
            if (img == null)
            {
                person.Photo = null;
                person.Photo_Thumbnail = null;
                person.Phote_Src = null;
            }
            else
            {
                person.Photo = new Photo();
                person.Photo.Data = (Bitmap)img.Clone();
                person.Photo_Thumbnail = null;
                person.Phote_Src = null;
            }
        }
        #endregion

        #region 数据移动
        /// <summary>
        /// Works on a deep clone so the source list keeps its own row. Name and Tag are taken from
        /// the source row, so the clone's Tag is the same value or PropertyDTO object that the
        /// source row holds. Group names other than the six listed leave the target unchanged.
        /// </summary>
        private void MoveItem(ListViewItem srcItem)
        {
            ListViewItem item = (ListViewItem)Common.DeepClone(srcItem);
            item.Name = srcItem.Name;
            item.Tag = srcItem.Tag;

            switch (item.Group.Name)
            {
                case "BaseInfo":
                    this.SetTargetInfo(item);
                    break;

                case "PhoneNumber":
                    this.SetTargetProperty(item, 1);
                    break;

                case "Email":
                    this.SetTargetProperty(item, 2);
                    break;

                case "HomePage":
                    this.SetTargetProperty(item, 3);
                    break;

                case "Date":
                    this.SetTargetProperty(item, 4);
                    break;

                case "Address":
                    this.SetTargetProperty(item, 5);
                    break;
            }
        }

        private void SetTargetInfo(ListViewItem item)
        {
            int index;
            // The clone's group belongs to no list, and the row would lose its list on leaving it.
            item.Group = null;
            // A base row with the same key replaces the existing one at the same position, so each
            // base field appears at most once in the target.
            if (lv_Target_Contact.Items.ContainsKey(item.Name))
            {
                index = lv_Target_Contact.Items.IndexOfKey(item.Name);
                lv_Target_Contact.Items.RemoveAt(index);
                lv_Target_Contact.Items.Insert(index, item);
            }
            else
            {
                lv_Target_Contact.Items.Add(item);
            }

            // Wheat marks rows that were moved from the source. The row is then put back into the
            // target's BaseInfo group, which is created at position 0 if missing.
            lv_Target_Contact.Items[item.Name].BackColor = Color.Wheat;
            lv_Target_Contact.Items[item.Name].Group = this.GetGroup(lv_Target_Contact, "BaseInfo", ndResource.Language.GetString("AddressBook.Columns.BaseInfo"), 0);

            ContactPerson target = (ContactPerson)lv_Target_Contact.Tag;
            DateTime time;
            // The value is the row's second column; its own text is the field's label.
            switch (item.Name)
            {
                case "GroupName":
                    target.GroupName = item.SubItems[1].Text;
                    break;

                case "Organization":
                    target.Organization = item.SubItems[1].Text;
                    break;

                case "Department":
                    target.Department = item.SubItems[1].Text;
                    break;

                case "JobTitle":
                    target.JobTitle = item.SubItems[1].Text;
                    break;

                case "Prefix":
                    target.Prefix = item.SubItems[1].Text;
                    break;

                case "Suffix":
                    target.Suffix = item.SubItems[1].Text;
                    break;

                case "NickName":
                    target.NickName = item.SubItems[1].Text;
                    break;

                case "Birthday":
                    // If the text does not parse, the contact keeps its previous birthday even
                    // though the row now shows the new text.
                    if (DateTime.TryParse(item.SubItems[1].Text, out time))
                    {
                        target.Birthday = time;
                    }
                    break;
            }
        }

        /// <summary>
        /// Unlike base rows, a property whose UniqueId already exists in the target is left as it
        /// is, and nothing is added. The index sets where a newly created group is placed, as
        /// described in GetGroup.
        /// </summary>
        private void SetTargetProperty(ListViewItem item, int index)
        {
            ContactPerson target = (ContactPerson)lv_Target_Contact.Tag;
            if (!lv_Target_Contact.Items.ContainsKey(item.Name))
            {
                // The group key, header text and tag are read before the group is cleared, because
                // they are needed to recreate the group in the target list.
                string name = item.Name;
                string groupKey = item.Group.Name;
                string groupText = item.Group.Header;
                PropertyDTO tag = (PropertyDTO)item.Tag;

                // The clone's group belongs to no list, and the row would lose its list on leaving it.
                item.Group = null;
                lv_Target_Contact.Items.Add(item);
                lv_Target_Contact.Items[name].BackColor = Color.Wheat;
                lv_Target_Contact.Items[name].Group = this.GetGroup(lv_Target_Contact, groupKey, groupText, index);

                // Adds the same PropertyDTO instance that the source row's Tag holds, not a copy.
                target.PropertyList.Add(tag);
            }
        }
        #endregion

        #region 数据修改
        /// <summary>
        /// Blanks a base field whose key matches the row's name: strings become empty and the
        /// birthday becomes null. Other names change nothing.
        /// </summary>
        private void DeleteInfo(ListViewItem item, ContactPerson person)
        {
            switch (item.Name)
            {
                case "GroupName":
                    person.GroupName = string.Empty;
                    break;

                case "Organization":
                    person.Organization = string.Empty;
                    break;

                case "Department":
                    person.Department = string.Empty;
                    break;

                case "JobTitle":
                    person.JobTitle = string.Empty;
                    break;

                case "Prefix":
                    person.Prefix = string.Empty;
                    break;

                case "Suffix":
                    person.Suffix = string.Empty;
                    break;

                case "NickName":
                    person.NickName = string.Empty;
                    break;

                case "Birthday":
                    person.Birthday = null;
                    break;
            }
        }
        #endregion

        #region 事件
        private void nd_btn_Move_Click(object sender, EventArgs e)
        {
            // Every selected source row is moved in turn, so base and property rows can be moved
            // together in one click.
            if (lv_Source_Contact.SelectedItems.Count > 0)
            {
                foreach (ListViewItem item in lv_Source_Contact.SelectedItems)
                {
                    this.MoveItem(item);
                }
            }
            // The photo goes across only when the user has checked the source photo and it has a
            // picture. The contact gets a clone through SetPhoto, and the target box gets its own
            // clone.
            if (this.pb_Source_Photo.Checked && pb_Source_Photo.PictureImage != null)
            {
                this.SetPhoto((ContactPerson)lv_Target_Contact.Tag, pb_Source_Photo.Image);
                this.pb_Target_Photo.BackgroundImage = (Bitmap)pb_Source_Photo.Image.Clone();
            }
        }

        private void nd_btn_Restore_Click(object sender, EventArgs e)
        {
            // Rebuilds both lists from a fresh clone of the backup. Everything moved or deleted
            // since opening is discarded, and args_ref is repointed at the clone's contacts.
            this.LoadData((DataConflictEventArgs)Common.DeepClone(args_backup));
        }

        private void nd_btn_Delete_Click(object sender, EventArgs e)
        {
            if (lv_Target_Contact.SelectedItems.Count > 0)
            {
                ContactPerson person = (ContactPerson)lv_Target_Contact.Tag;
                // Walks backwards so that RemoveAt does not shift the indexes of rows not yet
                // checked.
                for (int i = lv_Target_Contact.Items.Count - 1; i >= 0; i--)
                {
                    if (lv_Target_Contact.Items[i].Selected)
                    {
                        // Base rows are cleared field by field on the contact; all other rows are
                        // removed from the contact by the UniqueId held in their Name.
                        if (lv_Target_Contact.Items[i].Group.Name == "BaseInfo")
                        {
                            this.DeleteInfo(lv_Target_Contact.Items[i], person);
                        }
                        else
                        {
                            person.DeleteByUniqueId(lv_Target_Contact.Items[i].Name);
                        }
                        lv_Target_Contact.Items.RemoveAt(i);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Add, Cover and Skip each record the choice and the checkbox state on the caller's
        /// arguments before closing.
        /// </summary>
        private void nd_btn_Add_Click(object sender, EventArgs e)
        {
            args_ref.HandleType = ConflictHandleType.Add;
            args_ref.DoNotBother = this.cbDoNotBother.Checked;

            this.Close();
        }

        private void nd_btn_Cover_Click(object sender, EventArgs e)
        {
            args_ref.HandleType = ConflictHandleType.Cover;
            args_ref.DoNotBother = this.cbDoNotBother.Checked;
            // The edited target contact is placed in SrcData as well, so the caller receives the
            // merged result there.
            args_ref.SrcData = args_ref.TagData;

            this.Close();
        }

        private void nd_btn_Skip_Click(object sender, EventArgs e)
        {
            args_ref.HandleType = ConflictHandleType.Skip;
            args_ref.DoNotBother = this.cbDoNotBother.Checked;

            this.Close();
        }

        /// <summary>
        /// Flips the check state that nd_btn_Move_Click reads to decide whether the photo is
        /// copied.
        /// </summary>
        private void pb_Source_Photo_Click(object sender, EventArgs e)
        {
            this.pb_Source_Photo.Checked = !this.pb_Source_Photo.Checked;
        }
    }
}
