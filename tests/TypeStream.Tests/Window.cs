using System.Reflection;
using DorraBex;
using TypeStream;
using Xunit;

// Les tests de fenêtres partagent un seul affichage.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TypeStream.Tests;

/// <summary>
/// Ouvre Form1 comme Program.Main et atteint les membres que Windows Forms appelle.
/// </summary>
static class Window
{
    const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    public static Form1 Open()
    {
        var form = new Form1();
        form.Show();
        Pump(() => Boxes(form).Count == 2);
        return form;
    }

    /// <summary>Traite les messages jusqu'à ce que la condition soit vraie.</summary>
    public static void Pump(Func<bool> until)
    {
        var end = DateTime.Now.AddSeconds(10);
        do Application.DoEvents(); while (!until() && DateTime.Now < end);
        Assert.True(until());
    }

    public static T Find<T>(Control parent) where T : Control
        => parent is T t ? t : parent.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(c => c != null)!;

    public static List<TextControl> Boxes(Control parent)
        => Find<VellarixControl>(parent).Controls.OfType<TextControl>().ToList();

    public static object? Call(object target, string method, params object[] args)
        => target.GetType().GetMethods(All).First(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(target, args);

    public static T Get<T>(object target, string field)
    {
        for (var type = target.GetType(); type != null; type = type.BaseType)
            if (type.GetField(field, All) is FieldInfo f) return (T)f.GetValue(target)!;
        throw new MissingFieldException(field);
    }

    public static string[] Lines(TextControl box) => Get<string[]>(box, "_lines");
    public static int? Offset(TextControl box) => Get<int?>(box, "_caretOffset");
    public static int Line(TextControl box) => Get<int>(box, "_caretLine");
}
