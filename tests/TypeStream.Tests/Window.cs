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
        Pump(() => Boxes(form).Count == 2 && Offset(Boxes(form)[0]) != null);
        return form;
    }

    /// <summary>Traite les messages jusqu'à ce que la condition soit vraie.</summary>
    public static void Pump(Func<bool> until)
    {
        var end = DateTime.Now.AddSeconds(10);
        do Application.DoEvents(); while (!until() && DateTime.Now < end);
        Assert.True(until());
    }

    /// <summary>Une touche comme la boucle de messages la passe : PreviewKeyDown, puis les touches de dialogue.</summary>
    public static void Key(Control box, Keys key)
    {
        var message = Message.Create(box.Handle, 0x0100, (IntPtr)key, IntPtr.Zero);
        box.PreProcessControlMessage(ref message);
        Application.DoEvents();
    }

    public static void Type(Control box, string text)
    {
        foreach (var c in text) Call(box, "OnKeyPress", new KeyPressEventArgs(c));
    }

    /// <summary>Le point du caractère index de la ligne, au milieu de sa première rangée.</summary>
    public static MouseEventArgs At(TextControl box, int line, int index)
    {
        var font = Get<CharacterFontBuilder>(box, "_fontSizeBuilder");
        var x = Lines(box)[line].Take(index).Sum(c => font.CalculateSize(c.ToString()).size.Width) + 2;
        var y = Get<SizeF[]>(box, "_lengths").Take(line).Sum(l => l.Height) + Get<Font>(box, "_font").GetHeight() / 2;
        return new MouseEventArgs(MouseButtons.Left, 1, (int)x, (int)y, 0);
    }

    /// <summary>Tient la touche Ctrl du vrai clavier (xdotool), que Keyboard.CtrlKeyDown lit.</summary>
    public static void Ctrl(bool down)
    {
        System.Diagnostics.Process.Start("xdotool", (down ? "keydown" : "keyup") + " ctrl").WaitForExit();
        Pump(() => (Control.ModifierKeys == Keys.Control) == down);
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
