/*
 * Runs a watermark dialog. It binds one shared WaterMarkSetting to the dialog's controls, redraws
 * a watermark thumbnail over the page preview whenever that setting changes, and lists the
 * templates that WaterMarkSettingDAL stores so the user can load and delete them. On OK it checks
 * the content, the template name and the page range, asks for a target folder and hands the files
 * and the setting to WaterMarkService. Choosing a template copies its values into the shared
 * instance instead of replacing it, so every binding stays attached. Event handlers pick their
 * branch from the sender's Name.
 */
using AViewer.DAL;
using AViewer.Entitys;
using AViewer.Entitys.Base;
using AViewer.Extensions;
using AViewer.Service;
using AViewer.Service.Data;
using AViewer.Tools;
using Microsoft.Win32;
using Microsoft.WindowsAPICodePack.Dialogs;
using Syncfusion.Windows.Shared;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace AViewer.Views.Model
{
    /// <summary>
    /// The members window, FileModels, CurrentPageNumber, ShowDocumentPreview, SetPagination and
    /// GetPageRang are not declared here; they are inherited from BasePreviewDialogModel.
    /// </summary>
    internal class SetWaterMarkModel : BasePreviewDialogModel<SetWaterMark>
    {
        private Window ownerWindow;
        /// <summary>
        /// Templates loaded by BindTemplateList. This same list is the templateList ItemsSource, so
        /// the selected item is one of these objects.
        /// </summary>
        private List<WaterMarkSetting> entities;
        /// <summary>
        /// Index in entities of the template marked BeUsed. After loading it is -1 when no template
        /// is marked; after a delete it is clamped to 0.
        /// </summary>
        private int beUseIndex;
        /// <summary>
        /// The bindings capture this instance as their Source during InitializeComponent. Assigning
        /// a new object here would leave the controls bound to the old one.
        /// </summary>
        internal WaterMarkSetting WaterMarkSetting { get; set; }
        /// <summary>
        /// Filled from WaterMarkService after a successful apply, for the caller to read once the
        /// dialog closes.
        /// </summary>
        public FileModel CurrentFileModel { get; private set; }
        /// <summary>
        /// WaterMarkSetting must exist before InitializeComponent, because the bindings read it.
        /// Both InitializeComponent and ShowPreview are async void, so the constructor returns
        /// before fonts, templates or the preview have finished loading.
        /// </summary>
        public SetWaterMarkModel(SetWaterMark setWaterMark,int currentPageNumber) : base(setWaterMark) 
        {
            CurrentPageNumber = currentPageNumber;
            WaterMarkSetting = new WaterMarkSetting();
            ownerWindow = setWaterMark.Owner;
            InitializeComponent();
            ShowPreview();
        }
        /// <summary>
        /// Renders the document page first, then builds pagination from it. It is also rerun after
        /// a batch selection replaces FileModels.
        /// </summary>
        private async void ShowPreview()
        {
            await ShowDocumentPreview(false);
            SetPagination();
        }
        /// <summary>
        /// Awaits the font list before anything else, but starts the template load without awaiting
        /// it. Events are wired first, then the bindings. Each position radio button maps
        /// PositionType 0 to 3, and each r-button maps one cell of the 3x3 Position grid. The
        /// WaterMarkSettingChanged subscription comes last. The batch button is hidden, and never
        /// wired, when the first file is of type PRILAVEL; only that first file is checked.
        /// </summary>
        private async void InitializeComponent()
        {
            await bindSystemFontAndSize();
            BindTemplateList();
            

            if (FileModels.Count > 0 && FileModels[0].Type == FileType.PRILAVEL)
            {
                window.btnBatch.Visibility = Visibility.Collapsed;
            }
            else
            {
                window.btnBatch.Click += Button_Click;
            }

            window.templateList.SelectionChanged += TemplateList_SelectionChanged;
            window.btnDelete.Click += Button_Click;
            window.btnCancel.Click += Button_Click;

            window.textType.Checked += RadioButton_Checked;
            window.imageType.Checked += RadioButton_Checked;
            window.txbWaterMarkContent.TextChanged += Textbox_TextChanged;
            window.colorRed.MouseDown+=color_MouseDown;
            window.colorBlack.MouseDown+=color_MouseDown;
            window.colorBefor.MouseDown+=color_MouseDown;
            window.colorPick.SelectedBrushChanged += ColorPick_SelectedBrushChanged;
            window.btnOpenImageFile.Click += Button_Click;
            window.waterMarkImageFile.TextChanged += Textbox_TextChanged;
            window.btnRotate1.Click += Button_Click;
            window.btnRotate2.Click += Button_Click;
            window.btnRotate3.Click += Button_Click;

            window.positionCenter.Checked += RadioButton_Checked;
            window.positionTile.Checked += RadioButton_Checked;
            window.positionRadom.Checked += RadioButton_Checked;
            window.positionCustom.Checked += RadioButton_Checked;
            window.r11.Click += Position_Click;
            window.r12.Click += Position_Click;
            window.r13.Click += Position_Click;
            window.r21.Click += Position_Click;
            window.r22.Click += Position_Click;
            window.r23.Click += Position_Click;
            window.r31.Click += Position_Click;
            window.r32.Click += Position_Click;
            window.r33.Click += Position_Click;

            window.rbAll.Checked += RadioButton_Checked;
            window.txbPageRang.TextChanged += Textbox_TextChanged;

            window.cbAsTemplate.Checked += Checkbox_Checked;
            window.cbAsTemplate.Unchecked += Checkbox_Unchecked;
            window.txbTemplateName.TextChanged += Textbox_TextChanged;

            window.btnOK.Click += Button_Click;



            //Binding
            window.textType.SetBinding(ToggleButton.IsCheckedProperty, new Binding("WaterMarkType")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.TwoWay,
                Converter = new WaterMarkTypeToBool(),
                ConverterParameter = WaterMarkType.Text
            });
            window.imageType.SetBinding(ToggleButton.IsCheckedProperty, new Binding("WaterMarkType")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.TwoWay,
                Converter = new WaterMarkTypeToBool(),
                ConverterParameter = WaterMarkType.Image
            });

            window.textWaterMark.SetBinding(FrameworkElement.VisibilityProperty, new Binding("WaterMarkType")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.OneWay,
                Converter = new WaterMarkTypeToVisibility(),
                ConverterParameter = WaterMarkType.Text
            });

            window.imageWaterMark.SetBinding(FrameworkElement.VisibilityProperty, new Binding("WaterMarkType")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.OneWay,
                Converter = new WaterMarkTypeToVisibility(),
                ConverterParameter = WaterMarkType.Image
            });

            window.txbWaterMarkContent.SetBinding(TextBox.TextProperty, new Binding("TextContent")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.TwoWay
            });

            window.textFont.SetBinding(Selector.SelectedValueProperty, new Binding("FontName")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.TwoWay
            });


            window.textSize.SetBinding(Selector.SelectedValueProperty, new Binding("FontSize")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.TwoWay,
                StringFormat = "{0}"
            });

            window.colorNow.SetBinding(Border.BackgroundProperty, new Binding("TextColor")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.OneWay,
                Converter = new ColorToBrush()
            });

            window.colorPick.SetBinding(ColorPickerPalette.ColorProperty, new Binding("TextColor")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.TwoWay,
            });

            window.waterMarkImageFile.SetBinding(TextBox.TextProperty, new Binding("ImageFileName")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.OneWay,
                Converter = new OmitStringStart(),
                ConverterParameter = 20
            });

            window.waterMarkImageScale.SetBinding(RangeBase.ValueProperty, new Binding("ImageScale")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.TwoWay,
            });

            window.waterMarkAngle.SetBinding(IntegerTextBox.ValueProperty, new Binding("Angle")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.TwoWay,
                Converter = new AngleConvert()
            });

            window.waterMaskOpacity.SetBinding(RangeBase.ValueProperty, new Binding("Opacity")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.TwoWay
            });

            window.positionCenter.SetBinding(ToggleButton.IsCheckedProperty, new Binding("PositionType")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.TwoWay,
                Converter = new PositionTypeToBool(),
                ConverterParameter = 0
            });

            window.positionTile.SetBinding(ToggleButton.IsCheckedProperty, new Binding("PositionType")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.TwoWay,
                Converter = new PositionTypeToBool(),
                ConverterParameter = 1
            });

            window.positionRadom.SetBinding(ToggleButton.IsCheckedProperty, new Binding("PositionType")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.TwoWay,
                Converter = new PositionTypeToBool(),
                ConverterParameter = 2
            });

            window.positionCustom.SetBinding(ToggleButton.IsCheckedProperty, new Binding("PositionType")
            {
                Source = WaterMarkSetting,
                Mode = BindingMode.TwoWay,
                Converter = new PositionTypeToBool(),
                ConverterParameter = 3
            });

            window.r11.SetBinding(ToggleButton.IsCheckedProperty, new Binding("P11")
            {
                Source = WaterMarkSetting.Position,
                Mode = BindingMode.TwoWay,
            });
            window.r12.SetBinding(ToggleButton.IsCheckedProperty, new Binding("P12")
            {
                Source = WaterMarkSetting.Position,
                Mode = BindingMode.TwoWay,
            });
            window.r13.SetBinding(ToggleButton.IsCheckedProperty, new Binding("P13")
            {
                Source = WaterMarkSetting.Position,
                Mode = BindingMode.TwoWay,
            });
            window.r21.SetBinding(ToggleButton.IsCheckedProperty, new Binding("P21")
            {
                Source = WaterMarkSetting.Position,
                Mode = BindingMode.TwoWay,
            });
            window.r22.SetBinding(ToggleButton.IsCheckedProperty, new Binding("P22")
            {
                Source = WaterMarkSetting.Position,
                Mode = BindingMode.TwoWay,
            });
            window.r23.SetBinding(ToggleButton.IsCheckedProperty, new Binding("P23")
            {
                Source = WaterMarkSetting.Position,
                Mode = BindingMode.TwoWay,
            });
            window.r31.SetBinding(ToggleButton.IsCheckedProperty, new Binding("P31")
            {
                Source = WaterMarkSetting.Position,
                Mode = BindingMode.TwoWay,
            });
            window.r32.SetBinding(ToggleButton.IsCheckedProperty, new Binding("P32")
            {
                Source = WaterMarkSetting.Position,
                Mode = BindingMode.TwoWay,
            });
            window.r33.SetBinding(ToggleButton.IsCheckedProperty, new Binding("P33")
            {
                Source = WaterMarkSetting.Position,
                Mode = BindingMode.TwoWay,
            });

            WaterMarkSetting.WaterMarkSettingChanged += WaterMarkSettingChanged;

        }
        /// <summary>
        /// While the template is copied, the positionCustom handler is detached. Otherwise setting
        /// PositionType to 3 would check positionCustom and call setPositionAll(false), wiping the
        /// grid cells just copied from the template.
        /// </summary>
        private void TemplateList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //模板列表选中指定模板时显示模板内容
            window.positionCustom.Checked -= RadioButton_Checked;
            var setting = (WaterMarkSetting)window.templateList.SelectedItem;
            if (setting != null)
            {
                // Templates with Sort 0 cannot be deleted, so their delete button is hidden.
                window.btnDelete.Visibility = setting.Sort == 0 ? Visibility.Hidden : Visibility.Visible;
                showTemplateSetting(setting);
            }
            // Resets the previous-colour swatch to the Transparent resource colour, which
            // color_MouseDown treats as "no previous colour".
            window.colorBefor.Background = new SolidColorBrush((System.Windows.Media.Color)Application.Current.Resources["Transparent"]);
            window.positionCustom.Checked += RadioButton_Checked;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Names that are not listed fall through and do nothing.
            switch (((Button)sender).Name)
            {
                case "btnOK":
                    // checkPageRang returns true when the range is invalid. Apply runs only when
                    // there are files and the range parsed.
                    if (FileModels.Count > 0 && !checkPageRang())
                    {
                        tryApplyWaterMark();
                    }
                    break;
                case "btnRotate1":
                    // Preset angles of 30, 0 and -30 degrees. The change reaches waterMarkAngle
                    // through its two-way binding.
                    WaterMarkSetting.Angle = 30;
                    break;
                case "btnRotate2":
                    WaterMarkSetting.Angle = 0;
                    break;
                case "btnRotate3":
                    WaterMarkSetting.Angle = -30;
                    break;
                case "btnOpenImageFile":
                    openImageFile();
                    break;
                case "btnDelete":
                    DeleteTemplate();
                    break;
                case "btnBatch":
                    // Hides this dialog and shows the batch picker modally under the same owner.
                    // On OK it adopts the picker's files, falling back to AppData.FileModel if the
                    // list came back empty, then previews page 1 again.
                    BatchOperate batchOperate = new BatchOperate();
                    BatchOperateModel model = new BatchOperateModel(batchOperate, false, FileModels);
                    model.CallerType = this.GetType();
                    batchOperate.DataContext = model;
                    batchOperate.Owner = this.ownerWindow;
                    window.Hide();
                    if (batchOperate.ShowDialog() == true)
                    {
                        FileModels = model.FileModels;
                        if (FileModels.Count == 0 && AppData.FileModel != null)
                        {
                            FileModels.Add(AppData.FileModel);
                        }
                        CurrentPageNumber = 1;
                        ShowPreview(); 
                    }
                    // Shows the hidden dialog again, modally, whether or not the batch picker was
                    // accepted.
                    window.ShowDialog();
                    break;
                case "btnCancel":
                    window.Close();
                    break;
                

            }
        }
        private void Checkbox_Unchecked(object sender, RoutedEventArgs e)
        {
            switch (((CheckBox)sender).Name)
            {
                case "cbAsTemplate":
                    // Clears the template name when saving as a template is switched off.
                    window.txbTemplateName.Clear();
                    break;
            }
        }
        private void Checkbox_Checked(object sender, RoutedEventArgs e)
        {
            switch (((CheckBox)sender).Name)
            {
                case "cbAsTemplate":
                    // Moves keyboard focus and mouse capture to the name box so the user can type
                    // the template name at once.
                    window.txbTemplateName.Focus();
                    window.txbTemplateName.CaptureMouse();
                    break;
            }
        }
        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            switch (((RadioButton)sender).Name)
            {
                
                case "textType":
                    window.textWaterMark.Visibility = Visibility.Visible;
                    window.imageWaterMark.Visibility = Visibility.Collapsed;
                    // Only the template named by the Text.Default resource gets a type-specific
                    // angle: -45 for text and 0 for an image. Other templates keep their stored
                    // angle.
                    if (WaterMarkSetting.Name == Application.Current.Resources["Text.Default"].ToString())
                    {
                        WaterMarkSetting.Angle = -45;
                    }
                    break;
                case "imageType":
                    window.textWaterMark.Visibility = Visibility.Collapsed;
                    window.imageWaterMark.Visibility = Visibility.Visible;
                    if (WaterMarkSetting.Name == Application.Current.Resources["Text.Default"].ToString())
                    {
                        WaterMarkSetting.Angle = 0;
                    }
                    break;
                case "positionCenter":
                    // Center checks only P22, tile checks all nine cells, and random and custom
                    // clear every cell. In random mode ShowWaterMarkThum then marks one cell; in
                    // custom mode the user picks cells with the r-buttons.
                    setPositionAll(false, true);
                    break;
                case "positionTile":
                    setPositionAll(true);
                    break;
                case "positionRadom":
                    setPositionAll(false);
                    break;
                case "positionCustom":
                    setPositionAll(false);
                    break;
                case "rbAll":
                    // A single -1 entry is the page range this dialog stores when the all-pages
                    // button is checked.
                    WaterMarkSetting.PageRange = new int[] { -1 };
                    break;

            }
        }
        private void color_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The Rectangle swatches (red, black) set a fixed colour and push the current colour
            // into colorBefor. Clicking colorBefor instead swaps the two colours, unless it still
            // holds Transparent.
            if (sender is Rectangle)
            {
                // The current brush is saved before TextColor changes, because colorNow's
                // background follows TextColor through its binding.
                window.colorBefor.Background = window.colorNow.Background;
                var rectangle = (Rectangle)sender;
                WaterMarkSetting.TextColor = ((SolidColorBrush)rectangle.Fill).Color;
            }
            else
            { 
                var previousBrush = window.colorBefor.Background;
                if (((SolidColorBrush)previousBrush).Color != (System.Windows.Media.Color)Application.Current.Resources["Transparent"])
                {
                    window.colorBefor.Background = window.colorNow.Background;
                    WaterMarkSetting.TextColor = ((SolidColorBrush)previousBrush).Color;
                }
            }

        }
        private void Position_Click(object sender, RoutedEventArgs e)
        {
            // Any click on a grid cell switches the setting to custom placement (type 3).
            WaterMarkSetting.PositionType = 3;
            var button = (ToggleButton)sender;
            //这是因为ToggleButton在Click事件后会失效自动取反IsChecked属性。
            //Click事件后自动修改IsChecked，导致按钮选中颜色一直显示。需再次按一下才改变颜色
            button.IsChecked = !Convert.ToBoolean(button.Tag);
            // The Tag keeps the cell's intended state between clicks, and UpdataPositionTag keeps
            // it in sync. Convert.ToBoolean(null) is false, so a cell without a Tag becomes
            // checked on its first click.
            button.Tag = button.IsChecked;
            ShowWaterMarkThum();
        }
        private void ColorPick_SelectedBrushChanged(object sender, SelectedBrushChangedEventArgs e)
        {
            // Keeps the brush the palette replaced, so it can be restored from colorBefor.
            window.colorBefor.Background = e.OldBrush;
        }
        private void Textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            switch (((TextBox)sender).Name)
            {
                case "txbWaterMarkContent":
                    // Typing clears the error state and pushes the text straight into TextContent.
                    window.txbWaterMarkContent.SetValue(Property.IsErrorProperty, false);
                    WaterMarkSetting.TextContent = window.txbWaterMarkContent.Text;
                    break;
                case "waterMarkImageFile":
                    // Only a path to an existing file whose extension, lowercased, appears in
                    // ".png.jpg.bmp" is accepted. For example, "C:\a\logo.PNG" gives ".png" and is
                    // stored. Any other text leaves ImageFileName unchanged.
                    if (File.Exists(window.waterMarkImageFile.Text))
                    {
                        window.waterMarkImageFile.SetValue(Property.IsErrorProperty, false);
                        string extensions = ".png.jpg.bmp";
                        var fileInfo = new FileInfo(window.waterMarkImageFile.Text);
                        if (extensions.Contains(fileInfo.Extension.ToLower()))
                        {
                            WaterMarkSetting.ImageFileName = fileInfo.FullName;
                        }
                    }
                    break;
                case "txbTemplateName":
                    var text = window.txbTemplateName.Text.Trim();
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        // The error mark is cleared only when the name is non-blank and differs
                        // from this placeholder text; this handler never sets the error.
                        if (text != "请输入模板名称")
                        {
                            window.txbTemplateName.SetValue(Property.IsErrorProperty, false);
                        }
                    }
                    break;
            }
        }
        private void WaterMarkSettingChanged()
        {
            // CanUpdate is false while showTemplateSetting copies fields, so the thumbnail is not
            // redrawn once for each field.
            if (WaterMarkSetting.CanUpdate)
            {
                ShowWaterMarkThum();
            }
        }
        private void DeleteTemplate()
        {
            var dal = new WaterMarkSettingDAL();
            // The template is removed from storage and then from the list, matched by Name.
            dal.Delete(this.WaterMarkSetting);
            entities.RemoveAt(entities.FindIndex(t=>t.Name == WaterMarkSetting.Name));
            // The template still in use; when the deleted one was in use, the DAL marks the Sort 0
            // template, the first in the list.
            beUseIndex = Math.Max(entities.FindIndex(t => t.BeUsed), 0);
            // ItemsSource is set to null and back because List<T> raises no change notification,
            // so the control would not see the removal otherwise.
            window.templateList.ItemsSource = null;
            window.templateList.ItemsSource = entities;
            // Selecting index 0 raises SelectionChanged, which loads that template into
            // WaterMarkSetting.
            window.templateList.SelectedIndex = 0;
        }
        /// <summary>
        /// The center flag overrides only P22. For example, setPositionAll(false, true) leaves P22
        /// true and the other eight cells false. The cell Tags are synced afterwards so
        /// Position_Click toggles from the right state.
        /// </summary>
        internal void setPositionAll(bool isChecked, bool center = false)
        {
            WaterMarkSetting.Position.P11 = isChecked;
            WaterMarkSetting.Position.P12 = isChecked;
            WaterMarkSetting.Position.P13 = isChecked;

            WaterMarkSetting.Position.P21 = isChecked;
            WaterMarkSetting.Position.P22 = center ? true : isChecked;
            WaterMarkSetting.Position.P23 = isChecked;

            WaterMarkSetting.Position.P31 = isChecked;
            WaterMarkSetting.Position.P32 = isChecked;
            WaterMarkSetting.Position.P33 = isChecked;

            UpdataPositionTag();
        }
        /// <summary>
        /// Copies each grid flag into its button's Tag, which Position_Click reads as the button's
        /// last intended state.
        /// </summary>
        private void UpdataPositionTag()
        {
            window.r11.Tag = WaterMarkSetting.Position.P11;
            window.r12.Tag = WaterMarkSetting.Position.P12;
            window.r13.Tag = WaterMarkSetting.Position.P13;
            window.r21.Tag = WaterMarkSetting.Position.P21;
            window.r22.Tag = WaterMarkSetting.Position.P22;
            window.r23.Tag = WaterMarkSetting.Position.P23;
            window.r31.Tag = WaterMarkSetting.Position.P31;
            window.r32.Tag = WaterMarkSetting.Position.P32;
            window.r33.Tag = WaterMarkSetting.Position.P33;
        }

        /// <summary>
        /// Draws only the watermark, on a transparent bitmap the size of the page thumbnail, and
        /// shows it in waterMarkThum. Opacity is stored as 0 to 100: for example, 50 is pushed as
        /// 0.5.
        /// </summary>
        internal void ShowWaterMarkThum(bool realDraw = false)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext context = drawingVisual.RenderOpen();
            context.PushOpacity(WaterMarkSetting.Opacity / 100.0);

            //计算文本水印绘制坐标时，需要页面的宽度和高度 默认为A4纸尺寸 可根据需求变更
            double width = 793;
            // 210 mm / 25.4 × 96 ≈ 793 and 297 mm / 25.4 × 96 ≈ 1122, so the default matches an A4
            // page at 96 DPI.
            double height = 1122;

            if (window.documentThum.Source != null)
            {
                // Once a page preview exists, its size is used instead of the default.
                width = window.documentThum.Source.Width;
                height = window.documentThum.Source.Height;
            }

            //获取页面中间的九个点
            var centers = Helper.GetWaterMarkCenter((int)width, (int)height);
            // centers is indexed [row][column]: Pxy maps to centers[x-1][y-1], and [1][1] is the
            // page centre.
            switch (WaterMarkSetting.PositionType)
            {
                case 0://页面中间
                    DrawWaterMarkAtPoint(context, centers[1][1]);
                    break;
                case 1://平铺
                    for (int i = 0; i < 3; i++)
                        for (int j = 0; j < 3; j++)
                            DrawWaterMarkAtPoint(context, centers[i][j]);
                    break;
                case 2://随机
                    Random rd = new Random();
                    // Random.Next(1, 4) returns 1, 2 or 3. The result matches the 1-based Pxy
                    // names and is shifted to 0-based for centers.
                    int i1 = rd.Next(1, 4);
                    int j1 = rd.Next(1, 4);
                    // Marks the chosen cell in the grid through reflection on its Pxy property
                    // name. For example, i1 = 2 and j1 = 3 sets P23 and draws at centers[1][2].
                    typeof(Position).GetProperty($"P{i1}{j1}").SetValue(this.WaterMarkSetting.Position, true);
                    DrawWaterMarkAtPoint(context, centers[i1 - 1][j1 - 1]);
                    break;
                case 3://用户定义
                    
                    // Each checked cell draws its own copy, so several cells give several
                    // watermarks.
                    if (WaterMarkSetting.Position.P11)
                    {
                        DrawWaterMarkAtPoint(context, centers[0][0]);
                    }
                    if (WaterMarkSetting.Position.P12)
                    {
                        DrawWaterMarkAtPoint(context, centers[0][1]);
                    }
                    if (WaterMarkSetting.Position.P13)
                    {
                        DrawWaterMarkAtPoint(context, centers[0][2]);
                    }
                    if (WaterMarkSetting.Position.P21)
                    {
                        DrawWaterMarkAtPoint(context, centers[1][0]);
                    }
                    if (WaterMarkSetting.Position.P22)
                    {
                        DrawWaterMarkAtPoint(context, centers[1][1]);
                    }
                    if (WaterMarkSetting.Position.P23)
                    {
                        DrawWaterMarkAtPoint(context, centers[1][2]);
                    }
                    if (WaterMarkSetting.Position.P31)
                    {
                        DrawWaterMarkAtPoint(context, centers[2][0]);
                    }
                    if (WaterMarkSetting.Position.P32)
                    {
                        DrawWaterMarkAtPoint(context, centers[2][1]);
                    }
                    if (WaterMarkSetting.Position.P33)
                    {
                        DrawWaterMarkAtPoint(context, centers[2][2]);
                    }
                    break;
            }
            context.Close();
            // At 96 DPI the bitmap's pixel size equals its size in device-independent units.
            // Pbgra32 keeps the transparent background.
            var img = new RenderTargetBitmap((int)width, (int)height, 96, 96, PixelFormats.Pbgra32);
            img.Render(drawingVisual);
            window.waterMarkThum.Source = img;
        }
        /// <summary>
        /// The translate is pushed before the rotate, so the watermark turns about the target
        /// point. The content is then offset by half its width and height to centre it there. The
        /// two Pops undo the two pushes.
        /// </summary>
        private void DrawWaterMarkAtPoint(DrawingContext context, Point point)
        {
            TranslateTransform translate = new TranslateTransform(point.X, point.Y);
            RotateTransform rotate = new RotateTransform(WaterMarkSetting.Angle);
            context.PushTransform(translate);
            context.PushTransform(rotate);

            // Both the font size and the image size are multiplied by k.
            double k = 1.33;
            if (WaterMarkSetting.WaterMarkType == WaterMarkType.Text)
            {
                // FontSize is stored as a string and parsed with the current culture. For example,
                // "12" gives an em size of 12 × 1.33 = 15.96.
                var text = new FormattedText(WaterMarkSetting.TextContent, CultureInfo.GetCultureInfo("zh-cn"),
                    FlowDirection.LeftToRight, new Typeface(WaterMarkSetting.FontName),
                    double.Parse(WaterMarkSetting.FontSize) * k, new SolidColorBrush(WaterMarkSetting.TextColor), 1);
                double horizonal = text.Width / -2;
                double vertical = text.Height / -2;
                context.DrawText(text, new Point(horizonal, vertical));
            }
            else if (File.Exists(WaterMarkSetting.ImageFileName))
            {
                // The image is reloaded from disk on every draw. Scale is a percentage: a
                // 200-pixel-wide image at 50 draws 200 × 50 / 100 × 1.33 = 133 units wide.
                var img = new BitmapImage(new Uri(WaterMarkSetting.ImageFileName, UriKind.Absolute));
                var width = img.PixelWidth * WaterMarkSetting.ImageScale / 100 * k;
                var height = img.PixelHeight * WaterMarkSetting.ImageScale / 100 * k;
                Point p = new Point(width / -2, height / -2);
                Size size = new Size(width, height);
                context.DrawImage(img, new Rect(p, size));
            }
            context.Pop();
            context.Pop();
        }
        /// <summary>
        /// 尝试应用水印
        /// </summary>
        private void tryApplyWaterMark()
        {
            //检测水印内容
            bool CheckWaterMarkContent()
            {
                // An image watermark needs a file name, and a text watermark needs text. On
                // failure, the message resource is written into the empty box and the box is
                // marked as an error.
                if (WaterMarkSetting.WaterMarkType == WaterMarkType.Image)
                {
                    if (string.IsNullOrEmpty(WaterMarkSetting.ImageFileName))
                    {
                        window.waterMarkImageFile.Text = Application.Current.Resources["Text.Watermark.NoneContent"].ToString();
                        window.waterMarkImageFile.SetValue(Property.IsErrorProperty, true);
                        return false;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(WaterMarkSetting.TextContent))
                    {
                        window.txbWaterMarkContent.Text = Application.Current.Resources["Text.Watermark.NoneContent"].ToString();
                        window.txbWaterMarkContent.SetValue(Property.IsErrorProperty, true);
                        return false;
                    }
                }
                return true;
            }
            //检测是否选择保存模板
            bool CheckWaterMarkTemplate()
            {
                // When saving as a template, the name must be non-blank and must differ from the
                // Text.TemplateName placeholder. An accepted name becomes the setting's Name and
                // marks it as in use.
                string templateName = string.Empty;
                //是否将当前设置保存为模板
                if (window.cbAsTemplate.IsChecked.Value)
                {
                    templateName = window.txbTemplateName.Text.Trim();
                    //检测模板名称是否合法
                    if (string.IsNullOrWhiteSpace(templateName) || templateName == Application.Current.Resources["Text.TemplateName"].ToString())
                    {
                        window.txbTemplateName.Text = Application.Current.Resources["Text.TemplateName"].ToString();
                        window.txbTemplateName.SetValue(Property.IsErrorProperty, true);
                        return false;
                    }
                    else
                    {
                        WaterMarkSetting.Name = templateName;
                        WaterMarkSetting.BeUsed = true;
                    }
                }
                var dal = new WaterMarkSettingDAL();
                //未修改模板名称，说明只是使用已存在模板
                if (string.IsNullOrWhiteSpace(templateName))
                {
                    //修改模板使用状态
                    if (beUseIndex != window.templateList.SelectedIndex)
                    {
                        var entityOld = entities[beUseIndex];
                        //在entities中的模板BeUsed属性实时更新，在设置模板BeUsed属性为不使用会失效
                        entityOld.BeUsed = false;
                        WaterMarkSetting.BeUsed = true;

                        dal.UpdateUse(entityOld);
                        dal.UpdateUse(this.WaterMarkSetting);
                    }
                }
                else
                {
                    //更为新模板
                    var entityOld = entities[beUseIndex];
                    entityOld.BeUsed = false;
                    dal.UpdateUse(entityOld);

                    dal.Save(this.WaterMarkSetting);
                }
                return true;
            }
            // Content is checked before the template step, so no template is stored for an invalid
            // watermark, and both checks run before any folder is chosen.
            if (!CheckWaterMarkContent())
            {
                return;
            }
            if (!CheckWaterMarkTemplate())
            {
                return;
            }
            //选择水印要应用的文件夹
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            // A folder equal to any source file's directory is refused with a notice, so the
            // output never goes into the same folder as an input file. The comparison is plain
            // string equality.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                bool canApply = true;
                foreach (var item in FileModels)
                {
                    if (item.FileInfo.DirectoryName == dialog.FileName)
                    {
                        canApply = false;
                        Helper.ShowNoticeOK(ownerWindow, Application.Current.Resources["Text.Notice"].ToString(),Application.Current.Resources["Text.Watermark.SelectOtherDirectory"].ToString(),"ok");
                        break;
                    }
                }
                if (canApply)
                {
                    // The service writes into the chosen folder. Setting DialogResult to true
                    // closes the modal dialog.
                    WaterMarkService waterMarkService = new WaterMarkService(ownerWindow, dialog.FileName);
                    waterMarkService.ApplyToFile(FileModels, WaterMarkSetting);
                    CurrentFileModel = waterMarkService.CurrentFileModel;
                    window.DialogResult = true;
                }
            }
        }
        /// <summary>
        /// Setting SelectedIndex raises SelectionChanged, which copies the in-use template into
        /// WaterMarkSetting. When no template is marked BeUsed, the index is -1 and nothing is
        /// selected.
        /// </summary>
        private async void BindTemplateList()
        {
            //加载所有模板
            entities = await new WaterMarkSettingDAL().SelectAll();
            //当前使用模板序号
            beUseIndex = entities.FindIndex(t=>t.BeUsed);
            //绑定水印模板
            window.templateList.ItemsSource = entities;
            window.templateList.DisplayMemberPath = "Name";
            window.templateList.SelectedIndex = beUseIndex;
            // Deleting is not offered when only one template exists, none is selected, or the
            // selected one has Sort 0.
            window.btnDelete.Visibility = entities.Count == 1 || beUseIndex < 0 || entities[beUseIndex].Sort == 0 ? Visibility.Hidden : Visibility.Visible;
        }
        /// <summary>
        /// Turns redraws off while it copies the fields one by one, and turns them back on before
        /// assigning PositionType last. That last assignment drives the position radio buttons and
        /// can redraw the thumbnail once.
        /// </summary>
        private void showTemplateSetting(WaterMarkSetting setting)
        {
            WaterMarkSetting.CanUpdate = false;
            #region 位置

            WaterMarkSetting.Position.P11 = setting.Position.P11;
            WaterMarkSetting.Position.P12 = setting.Position.P12;
            WaterMarkSetting.Position.P13 = setting.Position.P13;
            WaterMarkSetting.Position.P21 = setting.Position.P21;
            WaterMarkSetting.Position.P22 = setting.Position.P22;
            WaterMarkSetting.Position.P23 = setting.Position.P23;
            WaterMarkSetting.Position.P31 = setting.Position.P31;
            WaterMarkSetting.Position.P32 = setting.Position.P32;
            WaterMarkSetting.Position.P33 = setting.Position.P33;

            // The Tags are synced so the next cell click toggles from the copied state.
            UpdataPositionTag();

            #endregion
            WaterMarkSetting.Name = setting.Name;
            WaterMarkSetting.WaterMarkType = setting.WaterMarkType;
            WaterMarkSetting.TextContent = setting.TextContent;
            WaterMarkSetting.FontName = setting.FontName;
            WaterMarkSetting.FontSize = setting.FontSize;
            WaterMarkSetting.TextColor = setting.TextColor;
            WaterMarkSetting.ImageFileName = setting.ImageFileName;
            WaterMarkSetting.ImageScale = setting.ImageScale;
            WaterMarkSetting.Angle = setting.Angle;
            WaterMarkSetting.Opacity = setting.Opacity;
            WaterMarkSetting.CanUpdate = true;
            WaterMarkSetting.PositionType = setting.PositionType;
        }
        /// <summary>
        /// 打开水印图片
        /// </summary>
        private void openImageFile()
        {
            // With DereferenceLinks off, picking a shortcut returns the shortcut's own path. The
            // chosen path appears in the box in shortened form through the one-way binding.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = Application.Current.Resources["Text.Watermark.SelectImage"].ToString();
            openFileDialog.Filter = Application.Current.Resources["Text.Watermark.ImageFilter"].ToString();
            openFileDialog.Multiselect = false;
            openFileDialog.DereferenceLinks = false;
            if (openFileDialog.ShowDialog()==true)
            {
                WaterMarkSetting.ImageFileName= openFileDialog.FileName;
            }
        }
        /// <summary>
        /// 检查页码范围是否合法
        /// </summary>
        /// <returns>范围不合法 true</returns>
        private bool checkPageRang()
        {
            int[] pageRang;
            // GetPageRang returns true when the text is invalid, and the box's error mark follows
            // that result.
            bool isError = GetPageRang(window.txbPageRang.Text, out pageRang);
            window.txbPageRang.SetValue(Property.IsErrorProperty, isError);
            // An empty result leaves the previous PageRange, such as the {-1} set by the all-pages
            // button.
            if (pageRang.Length != 0)
            {
                WaterMarkSetting.PageRange = pageRang;
            }
            return isError;
        }
    }
}
