/*
 * Shows a list of recording versions as VersionListItem children of pnlVersions and turns item
 * clicks, navigation buttons and a shared context menu into index-based events for the host. The
 * field _index tracks the current item; SelectVersion, AddVersionItem and the remove methods set
 * it, and the previous and next buttons read it. The context menu stores the index of the item it
 * was opened for in its Tag, and its commands read the index back from there. Refresh keeps the
 * buttons' enabled state in step after each change to the list, and the Collapsed property
 * animates the panel between two widths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Dalvator.Widgets.WPF;
using Lantalix.Media;
using Lantalix.ITF;

namespace Lantalix.IQMediaPlayer.GUILayer
{
    public partial class VersionsPanel
    {
        /// <summary>
        /// Each event passes the position of a child in pnlVersions; RemoveVersionItem renumbers
        /// items so that index and position stay equal.
        /// </summary>
        public delegate void VersionItemHandler(int index);
        public event EventHandler NewRecordingClicked;
        public event VersionItemHandler VersionClicked;
        public event VersionItemHandler VersionChosenChanged;
        public event VersionItemHandler VersionExportClicked;
        public event VersionItemHandler VersionDeleteClicked;
        public event VersionItemHandler VersionNormalizeClicked;

        /// <summary>
        /// Position of the current item, used only by the previous and next buttons to work out the
        /// neighbour index.
        /// </summary>
        private int _index;

        public VersionsPanel()
        {
            InitializeComponent();
            InitializeResources();
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }
        public static readonly DependencyProperty IsEditableProperty =
                    DependencyProperty.RegisterAttached("IsEditable", typeof(bool), typeof(VersionsPanel), new PropertyMetadata(isEditableChanged));
        /// <summary>
        /// Pushes the new value to items that already exist; items created later copy IsEditable in
        /// AddVersionItem.
        /// </summary>
        private static void isEditableChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is VersionsPanel p)
            {
                foreach (VersionListItem item in p.pnlVersions.Children.OfType<VersionListItem>())
                {
                    item.IsEditable = (bool)e.NewValue;
                }
            }
        }

        public bool Collapsed
        {
            get { return (bool)GetValue(CollapsedProperty); }
            set { SetValue(CollapsedProperty, value); }
        }
        public static readonly DependencyProperty CollapsedProperty =
                    DependencyProperty.RegisterAttached("Collapsed", typeof(bool), typeof(VersionsPanel), new PropertyMetadata(collapsedChanged));
        private static void collapsedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VersionsPanel p = o as VersionsPanel;
            foreach (VersionListItem item in p.pnlVersions.Children.OfType<VersionListItem>())
            {
                item.Collapsed = (bool)e.NewValue;
            }
            p?.AnimateCollapse();
        }
        public bool CanCollapse
        {
            get { return (bool)GetValue(CanCollapseProperty); }
            set { SetValue(CanCollapseProperty, value); }
        }
        /// <summary>
        /// Defaults to true; the callback only shows or hides bdrCollapse and does not change
        /// Collapsed.
        /// </summary>
        public static readonly DependencyProperty CanCollapseProperty =
                    DependencyProperty.RegisterAttached("CanCollapse", typeof(bool), typeof(VersionsPanel), new PropertyMetadata(true, canCollapseChanged));
        private static void canCollapseChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            VersionsPanel p = o as VersionsPanel;
            if (p != null)
            {
                p.bdrCollapse.Visibility = p.CanCollapse ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public void SetRecordingState(ExerciseStatus status)
        {
            // The grid is visible only while recording has started, and the status goes only to
            // the last item flagged IsNewVersion; if there is no such item, nothing is forwarded.
            internalGrid.Visibility = status == ExerciseStatus.started_recording ? Visibility.Visible : Visibility.Collapsed;
            (pnlVersions.Children.OfType<VersionListItem>().Where(p => p.IsNewVersion)).LastOrDefault()?.SetRecordingState(status);
        }

        public void InitializeResources()
        {
            txtRecordings.Text = Properties.Resources.Recordings.ToUpper();
            btnPrevRecording.ToolTip = Properties.Resources.PrevRecording;
            btnNextRecording.ToolTip = Properties.Resources.NextRecording;
            btnNewRecording.ToolTip = Properties.Resources.AddRecording;
            mnuItem.ToolTip = Properties.Resources.More + " ...";
            mnuItem.GetMenuItem("mnuOptimizeVolume").Header = Properties.Resources.OptimizeVolume;
            mnuItem.GetMenuItem("mnuExport").Header = Properties.Resources.ExportRecording;
            mnuItem.GetMenuItem("mnuDelete").Header = Properties.Resources.DeleteRecording;
        }
        internal void UpdateExportLabel(bool licensed)
        {
            // With a full licence the export entry has an empty label.
            mnuItem.GetMenuItem("mnuExport").Label = licensed ? "" : Properties.Resources.Export;
        }
        /// <summary>
        /// Rebuilds the list from scratch and skips recordings[0], so a list of four recordings
        /// yields three items with indexes 0 to 2.
        /// </summary>
        internal void LoadVersions(List<Recording> recordings)
        {
            _index = 0;
            pnlVersions.Children.Clear();
            for (int i = 1; i < recordings.Count; i++)
            {
                AddVersionItem(recordings[i]);
            }
            // With zero or one recording, no item is added above, so one empty item with a null
            // recording is added to keep the list from being empty.
            if (GetVersionItemCount() == 0) AddVersionItem();  
            Refresh();
        }

        public int GetVersionItemCount()
        {
            return pnlVersions.Children.Count;
        }
        /// <summary>
        /// Returns null for an index out of range; the cast assumes every child is a
        /// VersionListItem.
        /// </summary>
        public VersionListItem GetVersionItem(int index)
        {
            if (index >= 0 && index < pnlVersions.Children.Count)
            {
                return (VersionListItem)pnlVersions.Children[index];
            }
            return null;
        }
        public void RemoveVersionItems()
        {
            _index = 0;
            pnlVersions.Children.Clear();
            Refresh();
        }

        /// <summary>
        /// Resets _index to 0 even when the index is out of range and false is returned.
        /// </summary>
        public bool RemoveVersionItem(int index)
        {
            _index = 0;
            if (index >= 0 && index < pnlVersions.Children.Count)
            {
                pnlVersions.Children.RemoveAt(index);
                // Shifts later items down by one so that Index matches position again; removing
                // index 1 from items 0 to 3 renumbers the old 2 and 3 to 1 and 2.
                for (int i = index; i < pnlVersions.Children.Count; i++)
                {
                    GetVersionItem(i).Index--;
                }
                Refresh();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Reuses the last item flagged IsNewVersion instead of adding a second one, and only
        /// attaches the recording to it; otherwise it appends an item whose index is the current
        /// child count, such as 3 when three items exist.
        /// </summary>
        public int AddVersionItem(Recording recording = null)
        {
            var item = pnlVersions.Children.OfType<VersionListItem>().Where(p => p.IsNewVersion).LastOrDefault();
            if (item == null)
            {
                item = new VersionListItem(this, pnlVersions.Children.Count)
                {
                    IsEditable = IsEditable,
                };
                item.Clicked += new VersionListItem.VersionItemHandler(Item_Clicked);
                item.ChosenChanged += new VersionListItem.VersionItemHandler(Item_ChosenChanged);
                item.MenuButtonClicked += new VersionListItem.VersionItemHandler(btnItemMenu_Clicked);
                pnlVersions.Children.Add(item);
            }
            item.Recording = recording;
            // Makes the added or reused item current, so the previous and next buttons move from
            // it.
            _index = item.Index;

            Refresh();
            return item.Index;
        }

        private void Item_Clicked(int index)
        {
            VersionClicked?.Invoke(index);
        }
        private void Item_ChosenChanged(int index)
        {
            VersionChosenChanged?.Invoke(index);
        }

        /// <summary>
        /// Marks only the child at the given position as selected; an index out of range clears
        /// every selection but is still stored in _index.
        /// </summary>
        public void SelectVersion(int index)
        {
            _index = index;
            for (int i = 0; i < pnlVersions.Children.Count; i++)
            {
                ((VersionListItem)pnlVersions.Children[i]).IsSelected = (index == i);
            }
        }
        public void Refresh()
        {
            // A new recording can't be started while an item flagged IsNewVersion exists, and
            // previous and next need at least two items.
            btnNewRecording.IsEnabled = !pnlVersions.Children.OfType<VersionListItem>().Where(p => p.IsNewVersion).Any();
            btnPrevRecording.IsEnabled = (pnlVersions.Children.Count > 1);
            btnNextRecording.IsEnabled = (pnlVersions.Children.Count > 1);
        }
        private void btnCollapse_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Collapsed = !Collapsed;
        }
        /// <summary>
        /// Animates commandList from 300 to 60 when collapsing and from 60 to 300 when expanding,
        /// over 150 ms.
        /// </summary>
        private void AnimateCollapse()
        {
            var widthAnimation = new DoubleAnimation()
            {
                From = Collapsed ? 300 : 60,
                To = Collapsed ? 60 : 300,
                Duration = new Duration(TimeSpan.FromMilliseconds(150))
            };
            widthAnimation.Completed += new EventHandler(collapseAnimation_Completed);
            commandList.BeginAnimation(WidthProperty, widthAnimation);

            // When expanding, btnCollapse is put in a single row before the width grows; when
            // collapsing, the change to a single column waits for the animation to finish.
            if (!Collapsed)
            {
                btnCollapse.Columns = btnCollapse.Children.Count;
                btnCollapse.Rows = 1;
            }
        }

        private void collapseAnimation_Completed(object sender, EventArgs e)
        {
            // The mark glyph is swapped only after the animation ends, so it shows the new state
            // once the width has settled.
            btnCollapseMark.Text = Collapsed ? '\uE315'.ToString() : '\uE314'.ToString();
            if (Collapsed)
            {
                btnCollapse.Rows = btnCollapse.Children.Count;
                btnCollapse.Columns = 1;
            }
        }

        private void btnItemMenu_Clicked(int index)
        {
            VersionListItem item = GetVersionItem(index);
            if (item != null)
            {
                // Places the shared menu at the item's vertical offset inside pnlVersions and
                // records which item it belongs to.
                var position = item.TransformToAncestor(pnlVersions).Transform(new Point(0, 0));
                mnuItem.Top = position.Y;
                mnuItem.Tag = index;
                // Export and volume optimisation are hidden for an item flagged IsNewVersion.
                mnuItem.GetMenuItem("mnuExport").Visibility = item.IsNewVersion ? Visibility.Collapsed: Visibility.Visible;
                mnuItem.GetMenuItem("mnuOptimizeVolume").Visibility = item.IsNewVersion ? Visibility.Collapsed : Visibility.Visible;
                mnuItem.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void mnuOptimizeVolume_Click(object sender, EventArgs e)
        {
            // Tag is null until the menu has been opened for an item, and in that case nothing is
            // raised.
            if (mnuItem.Tag != null)
            {
                int index = (int)mnuItem.Tag;
                VersionNormalizeClicked?.Invoke(index);
            }
        }

        private void mnuExport_Click(object sender, EventArgs e)
        {
            if (mnuItem.Tag != null)
            {
                int index = (int)mnuItem.Tag;
                VersionExportClicked?.Invoke(index);
            }
        }


        private void mnuDelete_Click(object sender, EventArgs e)
        {
            if (mnuItem.Tag != null)
            {
                int index = (int)mnuItem.Tag;
                // The event is raised before the item is removed, so handlers still see the old
                // index and item, and the later items are renumbered only afterwards.
                VersionDeleteClicked?.Invoke(index);
                RemoveVersionItem(index);
            }
        }

        private void btnNewRecording_Click(object sender, RoutedEventArgs e)
        {
            NewRecordingClicked?.Invoke(this, null);
        }

        private void btnPrevRecording_Click(object sender, RoutedEventArgs e)
        {
            // Does not select anything itself; it asks the host through VersionClicked, and _index
            // changes only when SelectVersion or AddVersionItem runs.
            if (_index > 0)
            {
                VersionClicked?.Invoke(_index - 1);
            }
        }

        private void btnNextRecording_Click(object sender, RoutedEventArgs e)
        {
            // Stops at the last child, so with three items and _index 2 nothing is raised.
            if (_index < (pnlVersions.Children.Count - 1))
            {
                VersionClicked?.Invoke(_index + 1);
            }
        }
    }
}
