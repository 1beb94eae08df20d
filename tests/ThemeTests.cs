/*
 * Tests build small scenes of sprite-theming components and check which Sprite each one picks or
 * applies for the game style in force and the SubareaZone's theme. S makes named sprites so that
 * results can be compared by reference with Assert.Same. Each test starts with Game.Reset, then
 * sets the style through GameManager.gamestyle or Settings.gamestyle where it needs one.
 */
using StandIn;
using UnityEngine;
using Xunit;

public class ThemeTests
{
    static Sprite S(string name) => new Sprite { name = name };

    [Fact]
    public void ThemeApplierPicksByStyleThemeEmptyThemeAndGroundElseNull()
    {
        Game.Reset();
        Sprite smbCastle = S("smbCastle"), smbGround = S("smbGround"), smb3Any = S("smb3Any");
        ThemeApplier applier = null;
        Host.Build(() =>
        {
            applier = Scenes.Add<ThemeApplier>(Scenes.Obj("Block"), t => t.spritesets = new[]
            {
                new Spriteset { gameStyle = "SMB", theme = "Ground", sprite = smbGround },
                new Spriteset { gameStyle = "SMB", theme = "Castle", sprite = smbCastle },
                new Spriteset { gameStyle = "SMB3", theme = "", sprite = smb3Any },
            });
        });
        // Under the style in force after the reset, an exact theme match wins, and an unknown
        // theme such as Underwater falls back to the Ground entry.
        Assert.Same(smbCastle, applier.GetThemeSprite("Castle"));
        Assert.Same(smbGround, applier.GetThemeSprite("Underwater"));
        GameManager.gamestyle = "SMB3";
        // An entry with an empty theme matches any theme for its style; a style with no entries
        // gives null.
        Assert.Same(smb3Any, applier.GetThemeSprite("Castle"));
        GameManager.gamestyle = "SMAS";
        Assert.Null(applier.GetThemeSprite("Castle"));
    }

    [Fact]
    public void ThemeApplierThemesItsRendererByTheScenesZoneOnStart()
    {
        Game.Reset();
        Sprite castle = S("castle");
        SpriteRenderer renderer = null;
        Host.Build(() =>
        {
            // A non-global zone still supplies the theme the applier uses on its first step.
            Scenes.Add<SubareaZone>(Scenes.Obj("Zone"), z => { z.theme = "Castle"; z.global = false; });
            GameObject block = Scenes.Obj("Block");
            renderer = Scenes.Add<SpriteRenderer>(block);
            Scenes.Add<ThemeApplier>(block, t => t.spritesets = new[] { new Spriteset { gameStyle = "SMB", theme = "Castle", sprite = castle } });
        });
        Host.Step();
        Assert.Same(castle, renderer.sprite);
    }

    [Fact]
    public void TheBackdropKeepsNineTilesAroundTheCameraAndDriftsSkies()
    {
        Game.Reset();
        Sprite sky = S("sky"), skyTop = S("skyTop"), ground = S("ground");
        BackdropManager backdrop = null;
        Host.Build(() =>
        {
            // The backdrop lays its tiles around the camera tagged MainCamera.
            Scenes.Add<Camera>(Scenes.Obj("Camera", tag: "MainCamera"));
            Scenes.Add<SubareaZone>(Scenes.Obj("Zone"), z => { z.global = true; z.theme = "Sky"; });
            GameObject tile = Scenes.Obj("Tile");
            Scenes.Add<SpriteRenderer>(tile);
            Scenes.Add<Animator>(tile);
            backdrop = Scenes.Add<BackdropManager>(Scenes.Obj("Backdrop"), b =>
            {
                // The tile object serves as a template: after a second of running it is gone and
                // nine copies sit under the backdrop.
                b.tile = new[] { tile };
                b.appliers = new[]
                {
                    Scenes.Add<ThemeApplier>(Host.Prefab(Scenes.Obj("Low")), t => t.spritesets = new[] { new Spriteset { gameStyle = "SMB", theme = "Sky", sprite = sky }, new Spriteset { gameStyle = "SMB", theme = "Ground", sprite = ground } }),
                    Scenes.Add<ThemeApplier>(Host.Prefab(Scenes.Obj("High")), t => t.spritesets = new[] { new Spriteset { gameStyle = "SMB", theme = "Sky", sprite = skyTop } }),
                };
            });
        });
        Host.RunSeconds(1f);
        Assert.Null(GameObject.Find("Tile"));
        Assert.Equal(9, backdrop.transform.childCount);
        Transform first = backdrop.transform.GetChild(0);
        // Child 0 sits at local x of -1, checked to one decimal place, and shows the low applier's
        // Sky art, while child 6 shows the high applier's.
        Assert.Equal(-1f, first.localPosition.x, 1);
        Assert.Same(sky, first.GetComponent<SpriteRenderer>().sprite);
        Assert.Same(skyTop, backdrop.transform.GetChild(6).GetComponent<SpriteRenderer>().sprite);

        // With no zone the Ground art shows.
        backdrop.connectedSubarea = null;
        // Two more frames are enough to reapply the art once the subarea link is cleared.
        Host.Run(2);
        Assert.Same(ground, first.GetComponent<SpriteRenderer>().sprite);
    }

    [Fact]
    public void StyleArtSwapsPlainSpritesThemesPartsAndKeepsMatchingParts()
    {
        Game.Reset();
        // With SMB3 as the style, each catalogue entry's SMB3 spritesets are the ones that apply.
        Settings.gamestyle = "SMB3";
        Sprite brick = S("brick"), brick3 = S("brick3"), castle3 = S("castle3");
        // The brick entry maps to castle3 under Castle and to brick3 under Ground.
        var catalogue = new[] { new SpriteReplace { initial = brick, spritesets = new[] { new Spriteset { gameStyle = "SMB3", theme = "Castle", sprite = castle3 }, new Spriteset { gameStyle = "SMB3", theme = "Ground", sprite = brick3 } } } };
        SpriteRenderer plain = null, themed = null, part = null;
        GameObject keep = null, drop = null;
        Host.Build(() =>
        {
            Scenes.Add<SubareaZone>(Scenes.Obj("Zone"), z => z.theme = "Castle");
            plain = Scenes.Add<SpriteRenderer>(Scenes.Obj("Plain"), r => r.sprite = brick);
            themed = Scenes.Add<SpriteRenderer>(Scenes.Obj("Themed"), r => r.sprite = brick);
            Scenes.Add<ThemeApplier>(themed.gameObject);
            Scenes.Add<GeneralThemeApplier>(Scenes.Obj("Styles"), g => g.catalouge = catalogue);
            GameObject special = Scenes.Obj("Special");
            part = Scenes.Add<SpriteRenderer>(Scenes.Obj("Part", special.transform, active: false), r => r.sprite = brick);
            Scenes.Add<SpecialThemeApplier>(special, t => t.catalouge = catalogue);
            keep = Scenes.Obj("Smb3Only", active: false);
            drop = Scenes.Obj("NotSmb3");
            // The comma-separated style list activates keep under SMB3, while the inverted SMB3
            // match leaves drop no longer findable as an active object.
            Scenes.Add<ConditionalActivator>(Scenes.Obj("Parts"), c => c.parts = new System.Collections.Generic.List<ConditionalActivator.ConditionalPart>
            {
                new ConditionalActivator.ConditionalPart { part = keep, gamestyleMatch = "SMB,smb3" },
                new ConditionalActivator.ConditionalPart { part = drop, gamestyleMatch = "SMB3", invertGamestyleMatch = true },
            });
        });
        Host.Step();
        // The plain renderer gets the Ground swap brick3 despite the Castle zone, and the one
        // carrying a ThemeApplier keeps brick. The inactive part under Special gets the Castle
        // swap castle3.
        Assert.Same(brick3, plain.sprite);
        Assert.Same(brick, themed.sprite);
        Assert.Same(castle3, part.sprite);
        Assert.True(keep.activeSelf);
        Assert.Null(GameObject.Find("NotSmb3"));
    }
}
