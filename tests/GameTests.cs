/*
 * The tests drive the example host through whole play sessions. Each test reloads the scenes,
 * opens the workshop with a click and a short wait, then plays drags, clicks and waits as a player
 * would, and checks positions, joint settings, labels and game state. The static properties read
 * Workshop.Monitor and its active set at each access, so they follow the set after a new robot
 * replaces it. Engine and Workshop are static, so tests share that state and rely on Load to reset
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

// The stand-in is static: in one class, xunit runs the tests one at a time.
public class GameTests
{
    static RobotMonitor Monitor => Workshop.Monitor;
    static List<DragAndDropPart> Parts => Monitor.ActiveSet.Parts;
    static Vector3 Start => Monitor.RaceStartPosition.position;
    static Transform Body => Monitor.ActiveSet.Body.transform;

    static void OpenWorkshop()
    {
        Workshop.Load();
        Workshop.Play("click Play");
        // Thirteen frames let the workshop's scripts run Start and a few Updates before the first
        // input.
        Workshop.Play("wait 0.2");
    }

    // Screen points are world x and y while the camera is at rest.
    static void Drag(Vector3 from, Vector3 to) => Workshop.Play(FormattableString.Invariant($"drag {from.x} {from.y} {to.x} {to.y}"));
    /// <summary>
    /// The drag starts at the part's centre, so the press lands on that part, and ends on the
    /// socket's centre.
    /// </summary>
    static void Attach(int part, int socket) => Drag(Parts[part].transform.position, Monitor.ActiveSet.Body.AttachPoints[socket].transform.position);

    static void Race()
    {
        OpenWorkshop();
        // The first set is two wheels and a head on the three-socket body, so parts 0 to 2 go to
        // sockets 0 to 2.
        for (int i = 0; i < 3; i++)
            Attach(i, i);
        Workshop.Play("click Race");
    }

    [Fact]
    public void PlayLoadsTheWorkshop()
    {
        Workshop.Load();
        Assert.False(Monitor);
        Workshop.Play("click Play");
        Assert.True(Monitor && !GameObject.Find("Play"));
    }

    [Fact]
    public void APressedPartFollowsTheMouseWithItsGrabOffsetAndDepth()
    {
        OpenWorkshop();
        // Part 0 sits at (-6, -3, -1). Pressing at x -5.8 grabs it 0.2 right of its centre, so
        // releasing at (3.2, 3) leaves it at (3, 3) with its depth of -1 kept.
        Drag(new Vector3(-5.8f, -3, 0), new Vector3(3.2f, 3, 0));
        Assert.Equal("(3.00, 3.00, -1.00)", Parts[0].transform.position.ToString());
    }

    [Fact]
    public void APartAttachesOnASocketAndDetachesAwayFromEverySocket()
    {
        OpenWorkshop();
        Attach(0, 1);
        HingeJoint2D joint = Parts[0].Joint;
        Assert.True(Parts[0].Attached && joint.enabled && joint.useMotor && joint.motor.motorSpeed == 100);
        Assert.Same(Monitor.ActiveSet.Body.AttachPoints[1].GetComponent<Rigidbody2D>(), joint.connectedBody);
        Drag(Parts[0].transform.position, new Vector3(4, 4, 0));
        Assert.False(Parts[0].Attached || joint.enabled || joint.useMotor || joint.connectedBody);
    }

    [Fact]
    public void TheBodyStaysKinematicUntilEveryPartIsAttached()
    {
        OpenWorkshop();
        Attach(0, 0);
        Attach(1, 1);
        Assert.True(Monitor.ActiveSet.Body.rigidbody2D.isKinematic);
        Attach(2, 2);
        Assert.False(Monitor.ActiveSet.Body.rigidbody2D.isKinematic);
    }

    [Fact]
    public void ResetPutsThePartsInTheBoxAndDuringARaceTheBodyAtTheStart()
    {
        OpenWorkshop();
        foreach (string reset in new[] { "rightclick", "click Reset" })
        {
            Attach(0, 0);
            Workshop.Play(reset);
            Assert.Equal(Monitor.PartsBox.position, Parts[0].transform.position);
            Assert.False(Parts[0].Attached);
        }
        Race();
        Body.position = new Vector3(30, 2, 0);
        Workshop.Play("click Reset");
        Assert.Equal(Start, Body.position);
    }

    [Fact]
    public void OnlyAFinishedRobotRacesWithItsMotorsTurningClockwise()
    {
        OpenWorkshop();
        Attach(0, 0);
        Attach(1, 1);
        Workshop.Play("click Race");
        Assert.Equal(RobotMonitor.GameState.Assemble, Monitor.state);
        Attach(2, 2);
        Workshop.Play("click Race");
        // A drag during the race must move nothing: the body and every part stay exactly at the
        // start.
        Drag(Start, Vector3.forward);
        Assert.Equal(Start, Body.position);
        Assert.All(Parts, p => Assert.True(p.transform.position.Equals(Start) && p.GetComponent<Rigidbody2D>().angularVelocity < 0));
        Assert.Equal("Give Up :(", Monitor.RaceButton.GetComponentInChildren<TextMeshProUGUI>().text);
    }

    [Fact]
    public void TheCameraFollowsAndTheLabelsKeepTheBestDistance()
    {
        Race();
        Workshop.Play("wait 1");
        Assert.Equal("(3.00, 0.00, -10.00)", Monitor.Camera.position.ToString());
        // The body goes to 5 and then back to 2. The travel label follows the current distance,
        // while the best label keeps 5.
        Body.position = Start + new Vector3(5, 0, 0);
        Workshop.Play("wait 0.2");
        Body.position = Start + new Vector3(2, 0, 0);
        Workshop.Play("wait 0.2");
        Assert.Equal("Travel Distance: 2", Monitor.TravelDistanceText.text);
        Assert.Equal("Best Travel Distance: 5", Monitor.BestTravelDistanceText.text);
    }

    [Fact]
    public void AGiveUpOrAStallBringsANewRobotFiveSecondsLater()
    {
        Race();
        // With the body as the only root and the leg as the only part, the next robot is
        // predictable apart from its random leg count.
        Monitor.ValidRoots.RemoveAt(1);
        Monitor.ValidParts.RemoveAt(0);
        Workshop.Play("click Race");
        Assert.Equal(RobotMonitor.GameState.Interim, Monitor.state);
        Workshop.Play("click Race");
        Workshop.Play("wait 5");
        Assert.Equal("Completed Robots: 1", Monitor.ScoreText.text);
        // With the leg as the only valid part: 2 to 5 legs, each with its foot, and a head.
        List<DragAndDropPart> legs = Parts.Where(p => p.GetComponentsInChildren<DragAndDropPart>().Length > 1).ToList();
        Assert.InRange(legs.Count, 2, 5);
        Assert.All(legs, leg => Assert.Contains(leg.GetComponentsInChildren<DragAndDropPart>()[1], Parts));
        Assert.Equal(2 * legs.Count + 1, Parts.Count);

        // Every part, feet included, goes on socket 0.
        for (int i = 0; i < Parts.Count; i++)
            Attach(i, 0);
        Workshop.Play("click Race");
        // Nothing moves the body, so its velocity is set by hand. Nine seconds of steady motion
        // keep the race on, and after it stops, four seconds are enough to end it.
        Monitor.ActiveSet.Body.rigidbody2D.velocity = new Vector2(1, 0);
        Workshop.Play("wait 9");
        Assert.Equal(RobotMonitor.GameState.RaceTime, Monitor.state);
        Monitor.ActiveSet.Body.rigidbody2D.velocity = Vector2.zero;
        Workshop.Play("wait 4");
        Assert.Equal(RobotMonitor.GameState.Interim, Monitor.state);
        Workshop.Play("wait 5");
        Assert.Equal("Completed Robots: 2", Monitor.ScoreText.text);
    }

    [Fact]
    public void TheBackgroundScrolls()
    {
        OpenWorkshop();
        Material background = GameObject.Find("Background").GetComponent<Renderer>().material;
        Vector2 before = background.mainTextureOffset;
        Workshop.Play("wait 1");
        // One second of 1/64 s frames moves the offset 0.1 along each axis.
        Assert.Equal("(0.10, 0.10)", (background.mainTextureOffset - before).ToString());
    }
}
