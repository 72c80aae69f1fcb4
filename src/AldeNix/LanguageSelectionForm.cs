/*
 * Shows a modal dialog with ten radio buttons, each tagged with a Language value. It preselects
 * the button matching GameConfig.language, and on OK passes the checked value to
 * GameConfig.SetLanguage. Each button's CheckedChanged handler copies its tag into
 * selectedLanguage. Setting Checked in LoadCurrentLanguage raises that handler, so it must run
 * after InitializeComponent has created the buttons.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using BrisaVo;

namespace AldeNix
{
    [DesignerCategory("Code")]
    public class LanguageSelectionForm : Form
    {
        private TableLayoutPanel tableLayoutPanel;
        private Button okButton;
        private Button cancelButton;
        private GroupBox languageGroupBox;
        private RadioButton cnRadioButton;
        private RadioButton twRadioButton;
        private RadioButton enRadioButton;
        private RadioButton krRadioButton;
        private RadioButton tuRadioButton;
        private RadioButton esRadioButton;
        private RadioButton ptRadioButton;
        private RadioButton frRadioButton;
        private RadioButton deRadioButton;
        private RadioButton ruRadioButton;
        
        /// <summary>
        /// Written only by RadioButton_CheckedChanged. Because LoadCurrentLanguage always checks
        /// one button, it holds a shown option before OK is pressed.
        /// </summary>
        private Language selectedLanguage;
        
        public LanguageSelectionForm()
        {
            InitializeComponent();
            LoadCurrentLanguage();
        }
        
        private void InitializeComponent()
        {
            this.Text = "选择语言";
            this.Size = new Size(400, 350);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ShowInTaskbar = false;
            
            // 创建主布局
            tableLayoutPanel = new TableLayoutPanel();
            tableLayoutPanel.Dock = DockStyle.Fill;
            tableLayoutPanel.RowCount = 2;
            tableLayoutPanel.ColumnCount = 1;
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 80F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 20F));
            this.Controls.Add(tableLayoutPanel);
            
            // 语言选择组
            languageGroupBox = new GroupBox();
            languageGroupBox.Text = "语言 / Language";
            languageGroupBox.Dock = DockStyle.Fill;
            tableLayoutPanel.Controls.Add(languageGroupBox, 0, 0);
            
            // 按钮面板
            TableLayoutPanel buttonPanel = new TableLayoutPanel();
            buttonPanel.Dock = DockStyle.Fill;
            buttonPanel.ColumnCount = 3;
            buttonPanel.RowCount = 1;
            buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            buttonPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel.Controls.Add(buttonPanel, 0, 1);
            
            // 确定按钮
            okButton = new Button();
            okButton.Text = "确定";
            okButton.DialogResult = DialogResult.OK;
            okButton.Click += OkButton_Click;
            buttonPanel.Controls.Add(okButton, 1, 0);
            
            // 取消按钮
            cancelButton = new Button();
            cancelButton.Text = "取消";
            cancelButton.DialogResult = DialogResult.Cancel;
            buttonPanel.Controls.Add(cancelButton, 2, 0);
            
            // 语言选择流式面板
            FlowLayoutPanel languageFlowPanel = new FlowLayoutPanel();
            languageFlowPanel.Dock = DockStyle.Fill;
            languageFlowPanel.FlowDirection = FlowDirection.TopDown;
            languageFlowPanel.WrapContents = false;
            languageFlowPanel.AutoScroll = true;
            languageGroupBox.Controls.Add(languageFlowPanel);
            
            // 添加语言选项 - 按照Language枚举顺序
            // CN
            cnRadioButton = CreateLanguageRadioButton("简体中文", Language.CN);
            languageFlowPanel.Controls.Add(cnRadioButton);
            
            // TW
            twRadioButton = CreateLanguageRadioButton("繁體中文", Language.TW);
            languageFlowPanel.Controls.Add(twRadioButton);
            
            // EN
            enRadioButton = CreateLanguageRadioButton("English", Language.EN);
            languageFlowPanel.Controls.Add(enRadioButton);
            
            // KR
            krRadioButton = CreateLanguageRadioButton("한국어", Language.KR);
            languageFlowPanel.Controls.Add(krRadioButton);
            
            // TU
            tuRadioButton = CreateLanguageRadioButton("Türkçe", Language.TU);
            languageFlowPanel.Controls.Add(tuRadioButton);
            
            // ES
            esRadioButton = CreateLanguageRadioButton("Español", Language.ES);
            languageFlowPanel.Controls.Add(esRadioButton);
            
            // PT
            ptRadioButton = CreateLanguageRadioButton("Português", Language.PT);
            languageFlowPanel.Controls.Add(ptRadioButton);
            
            // FR
            frRadioButton = CreateLanguageRadioButton("Français", Language.FR);
            languageFlowPanel.Controls.Add(frRadioButton);
            
            // DE
            deRadioButton = CreateLanguageRadioButton("Deutsch", Language.DE);
            languageFlowPanel.Controls.Add(deRadioButton);
            
            // RU
            ruRadioButton = CreateLanguageRadioButton("Русский", Language.RU);
            languageFlowPanel.Controls.Add(ruRadioButton);
        }
        
        private RadioButton CreateLanguageRadioButton(string text, Language language)
        {
            RadioButton radioButton = new RadioButton();
            radioButton.Text = text;
            // RadioButton_CheckedChanged casts this tag back to Language, so a button without a
            // Language tag would fail that cast.
            radioButton.Tag = language;
            radioButton.AutoSize = true;
            radioButton.Margin = new Padding(10, 5, 10, 5);
            radioButton.CheckedChanged += RadioButton_CheckedChanged;
            return radioButton;
        }
        
        private void RadioButton_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            // Unchecking the previously selected button in the group also raises CheckedChanged,
            // and this test ignores that event.
            if (radioButton != null && radioButton.Checked)
            {
                selectedLanguage = (Language)radioButton.Tag;
            }
        }
        
        private void LoadCurrentLanguage()
        {
          
            switch (GameConfig.language)
            {
                case Language.CN:
                    cnRadioButton.Checked = true;
                    break;
                case Language.TW:
                    twRadioButton.Checked = true;
                    break;
                case Language.EN:
                    enRadioButton.Checked = true;
                    break;
                case Language.KR:
                    krRadioButton.Checked = true;
                    break;
                case Language.TU:
                    tuRadioButton.Checked = true;
                    break;
                case Language.ES:
                    esRadioButton.Checked = true;
                    break;
                case Language.PT:
                    ptRadioButton.Checked = true;
                    break;
                case Language.FR:
                    frRadioButton.Checked = true;
                    break;
                case Language.DE:
                    deRadioButton.Checked = true;
                    break;
                case Language.RU:
                    ruRadioButton.Checked = true;
                    break;
                // Any language value without a button here falls back to English. If the stored
                // value has no button, pressing OK saves EN.
                default:
                    enRadioButton.Checked = true;
                    break;
            }
        }
        
        /// <summary>
        /// Cancel has no Click handler, so only OK can change the setting.
        /// </summary>
        private void OkButton_Click(object sender, EventArgs e)
        {
            // 保存所选语言
            if (GameConfig.language != selectedLanguage)
            {
                // Skipped when the choice is unchanged, so pressing OK without picking a new
                // language never calls SetLanguage.
                GameConfig.SetLanguage(selectedLanguage);
            }
        }
    }
}
