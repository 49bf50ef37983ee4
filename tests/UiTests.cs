/*
 * Tests the hub scene's UI: the three log consoles, the input field's placeholder, and Tab and
 * Shift-Tab focus moves. Shown splits a console's text into lines, and Selected gives the name of
 * the EventSystem's selected object, or null. Commands go through scene.Do, and Hub.Frames lets
 * selection changes take effect.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class UiTests
{
    /// <summary>
    /// Trimming first keeps a trailing newline from adding an empty last entry.
    /// </summary>
    static string[] Shown(Text console) => console.text.Trim().Split(Environment.NewLine);

    static string Selected() => EventSystem.current.currentSelectedGameObject?.name;

    [Fact]
    public void ConsolesShowTheTenNewestNewestFirstWhileInDebugMode()
    {
        using var scene = Hub.Start();
        var logger = scene.logger;
        Assert.Equal(Debug.isDebugBuild, logger.InDebugMode);

        for (int i = 1; i <= 12; i++)
            scene.Do("log m" + i);
        // Of m1 to m12 only m3 to m12 fit in ten lines, and reversing puts m12 first.
        var newestTen = Enumerable.Range(3, 10).Reverse().Select(i => "m" + i).ToArray();
        Assert.Equal(newestTen, Shown(logger.OtherLogConsole));

        scene.Do("in a");
        scene.Do("out b");
        Assert.Equal(new[] { "a" }, Shown(logger.InBoundConsole));
        Assert.Equal(new[] { "b" }, Shown(logger.OutBoundConsole));
        Assert.Equal(newestTen, Shown(logger.OtherLogConsole));

        // With debug off a log is not added, and once it is back on the next log appears at the
        // top.
        scene.Do("debug off");
        scene.Do("log hidden");
        Assert.Equal(newestTen, Shown(logger.OtherLogConsole));

        scene.Do("debug on");
        scene.Do("log shown");
        Assert.Equal("shown", Shown(logger.OtherLogConsole)[0]);
    }

    [Fact]
    public void PlaceholderShowsOnlyWhileTheFieldIsEmptyAndNotSelected()
    {
        using var scene = Hub.Start();
        var placeholder = scene.placeholder.placeholderText;
        Assert.True(placeholder.activeSelf);

        scene.Do("select Field");
        Assert.False(placeholder.activeSelf);
        scene.Do("select DebugToggle");
        Assert.True(placeholder.activeSelf);

        scene.Do("select Field");
        scene.Do("type hi");
        // Tab moves focus to RecreateButton, and the placeholder stays hidden because the field
        // now holds text.
        scene.Do("tab");
        Hub.Frames(1);
        Assert.Equal("RecreateButton", Selected());
        Assert.False(placeholder.activeSelf);

        // Clearing empties the field, and with focus elsewhere the placeholder shows again.
        scene.Do("clear");
        Assert.Equal("", scene.field.text);
        Assert.True(placeholder.activeSelf);
    }

    [Fact]
    public void TabMovesTheSelectionDownAndShiftTabUp()
    {
        using var scene = Hub.Start();
        scene.Do("tab");
        Hub.Frames(1);
        // With nothing selected, Tab selects nothing.
        Assert.Null(Selected());

        // A second field with the same component: one press still moves the focus by one.
        var second = new GameObject("SecondField");
        // Components added to an inactive object do not run their startup until it is activated,
        // so placeholderText is set first.
        second.SetActive(false);
        second.AddComponent<InputField>();
        second.AddComponent<LanleVik.Utilities.ToggleInputPlaceholder>().placeholderText = new GameObject("SecondPlaceholder");
        second.SetActive(true);

        try
        {
            scene.Do("select Field");
            // Field, RecreateButton and DebugToggle come in that order; Tab on the last stays
            // there, and Shift-Tab walks back.
            foreach (var (command, expected) in new[] { ("tab", "RecreateButton"), ("tab", "DebugToggle"), ("tab", "DebugToggle"), ("shift-tab", "RecreateButton"), ("shift-tab", "Field") })
            {
                scene.Do(command);
                Hub.Frames(1);
                Assert.Equal(expected, Selected());
            }
        }
        finally
        {
            // Destroyed in finally so the extra field never stays behind for other tests.
            UnityEngine.Object.Destroy(second);
        }
    }
}
