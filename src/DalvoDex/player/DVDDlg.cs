/*
 * Lets the user choose which tracks of a list are comment targets. The constructor adds one
 * checked-list item per TrackInfo, in list order, and pre-checks it from its commentTarget flag.
 * The OK handler writes the check states back into those same TrackInfo objects by index, so item
 * i must stay paired with trackList[i]. The caller's list is changed in place and holds the result
 * once the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ServiceModel;

using DalvoDex.player.utils;
using DalvoDex.player.core;

namespace DalvoDex.player
{
	public partial class DVDDlg : System.Windows.Forms.Form
    {
        private List<TrackInfo> trackList;

		public DVDDlg(List<TrackInfo> trackList)
		{
			InitializeComponent();

            this.trackList = trackList;
            setDVDInfo(trackList);
        }

        private void setDVDInfo(List<TrackInfo> trackList)
        {
            for (int i = 0; i < trackList.Count; i++)
            {
                TrackInfo info = trackList[i];
                // The label is the name followed by the source in parentheses, such as
                // "Title1(path)". Add returns the new item's index, which equals i because the
                // list starts empty.
                int index = this.lstDVDTrack.Items.Add(info.TrackName + "(" + info.SourceURL + ")");
                if (info.commentTarget)
                    this.lstDVDTrack.SetItemChecked(index, true);
                else
                    this.lstDVDTrack.SetItemChecked(index, false);
            }
        }
        void BtnOkClick(object sender, EventArgs e)
        {
            // The dialog stays open when no track is checked; OK is set only at the end (the button
            // carries no DialogResult, which Mono would act on before this check).
            if (this.lstDVDTrack.CheckedIndices.Count == 0)
            {
                MessageDlgUtil.ShowErrorMessage(this, "コメント対象のトラックを選択してください。");
                this.DialogResult = DialogResult.None;
                return;
            }

            // Check state is read by position, which works only because setDVDInfo added the items
            // in this same order. Every track is overwritten, so unchecked tracks lose any earlier
            // true flag.
            for (int i = 0; i < trackList.Count; i++)
            {
                TrackInfo info = trackList[i];
                if (this.lstDVDTrack.GetItemChecked(i))
                    info.commentTarget = true;
                else
                    info.commentTarget = false;
            }
            this.DialogResult = DialogResult.OK;
        }

    }
}
