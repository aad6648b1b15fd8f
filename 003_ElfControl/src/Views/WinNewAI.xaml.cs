using ElfControl.Entitys;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using ZdfFlatUI;
using GalvaTro.Models.Datas;
using ElfControl.Providers;

namespace ElfControl.Views;

/// <summary>
/// 添加AI模型
/// </summary>
public partial class WinNewAI : ZWindow
{
    private readonly AIYOLO _ai;
    private readonly bool _isEdit;
    public WinNewAI(AIYOLO ai = null)
    {
        InitializeComponent();

        if (ai == null)
        {
            _isEdit = false;
            Title = "新增模型";
            _ai = new AIYOLO { Account = RuntimeData.CurrentUser.Account };
        }
        else
        {
            _isEdit = true;
            Title = "编辑模型 - " + ai.Name;
            _ai = ai;
            // The YOLO version cannot be changed once a model exists.
            CmbVersion.IsEnabled = false;
            // Version 5 maps to index 0 and any other value to index 1. This mirrors the reverse
            // mapping used on save.
            CmbVersion.SelectedIndex = ai.YOLOVersion == 5 ? 0 : 1;
            TxtName.Text = ai.Name;
            TxtModelPath.Text = ai.ModelPath;
            TxtClassPath.Text = ai.ClassPath;
        }
    }

    private void BtnSave_OnClick(object sender, RoutedEventArgs e)
    {
        var name = TxtName.Text.Trim();
        if (string.IsNullOrWhiteSpace(name))
        {
            ZMessageBox.Show("请输入名称");
            return;
        }
        if (_isEdit)
        {
            // Names must be unique among RuntimeData.Scripts. When editing, the model's own Id is
            // excluded so it can keep its name.
            if (RuntimeData.Scripts.Any(x => x.Name == name && x.Id != _ai.Id))
            {
                ZMessageBox.Show(name + " 名字已经存在");
                return;
            }
        }
        else
        {
            if (RuntimeData.Scripts.Any(x => x.Name == name))
            {
                ZMessageBox.Show(name + " 名字已经存在");
                return;
            }
        }
        _ai.Name = name;

        if (string.IsNullOrWhiteSpace(TxtModelPath.Text))
        {
            ZMessageBox.Show("请选择模型路径");
            return;
        }
        if (string.IsNullOrWhiteSpace(TxtClassPath.Text))
        {
            ZMessageBox.Show("请选择类别路径");
            return;
        }
        _ai.ModelPath = TxtModelPath.Text;
        _ai.ClassPath = TxtClassPath.Text;
        _ai.YOLOVersion = CmbVersion.SelectedIndex == 0 ? 5 : 7;
        if (_isEdit)
        {
            // Editing saves the change and reloads the model. A new model is also added to
            // RuntimeData.AIYOLOs before loading.
            SingleInstance<AIYOLOProvider>.Instance.Update(_ai);
            _ai.LoadModel(true);
        }
        else
        {
            SingleInstance<AIYOLOProvider>.Instance.Add(_ai);
            RuntimeData.AIYOLOs.Add(_ai);
            _ai.LoadModel(true);
        }

        DialogResult = true;
    }

    private void BtnModelFile_OnClick(object sender, RoutedEventArgs e)
    {
        var path = SelectFileWpf("模型(*.onnx)|*.onnx");
        if (path != null)
        {
            TxtModelPath.Text = path;
            // Picking a model file overwrites the name with the file name, extension included.
            TxtName.Text = Path.GetFileName(path);
        }
    }

    private void BtnClassFile_OnClick(object sender, RoutedEventArgs e)
    {
        var path = SelectFileWpf("类别名称(*.txt)|*.txt");
        if (path != null)
        {
            // A class file is rejected only when it has no lines at all.
            var lines = File.ReadAllLines(path);
            if (lines.Length == 0)
            {
                ZMessageBox.Show("无效的类别文件");
                return;
            }
            TxtClassPath.Text = path;
        }
    }

    private string SelectFileWpf(string filter)
    {
        var openFile = new OpenFileDialog { Filter = filter };
        // A cancelled or dismissed dialog yields null.
        if (openFile.ShowDialog().GetValueOrDefault())
        {

            return openFile.FileName;
        }

        return null;
    }
}
