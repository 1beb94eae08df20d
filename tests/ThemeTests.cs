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
        Assert.Same(smbCastle, applier.GetThemeSprite("Castle"));
        Assert.Same(smbGround, applier.GetThemeSprite("Underwater"));
        GameManager.gamestyle = "SMB3";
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
            Scenes.Add<SubareaZone>(Scenes.Obj("Zone"), z => { z.theme = "Castle"; z.global = false; });
            GameObject block = Scenes.Obj("Block");
            renderer = Scenes.Add<SpriteRenderer>(block);
            Scenes.Add<ThemeApplier>(block, t => t.spritesets = new[] { new Spriteset { gameStyle = "SMB", theme = "Castle", sprite = castle } });
        });
        Host.Step();
        Assert.Same(castle, renderer.sprite);
    }
}
