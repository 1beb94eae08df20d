#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
using UnityEngine.Tilemaps;

using System.Linq;

[CreateAssetMenu]
public class SMBRuleTile : RuleTile<SMBRuleTile.Neighbor> {
    public class Neighbor : RuleTile.TilingRuleOutput.Neighbor {
        public const int None = 3;
        public const int Full = 4;
        public const int StyleSMB = 100;
        public const int StyleSMAS = 101;
        public const int StyleSMB3 = 102;
        public const int EditorOnly = 1337;
    }

    public bool edit;
    [InspectorName("Connector Tiles")] public TileBase[] fullTiles;

    public SMBRuleTile   copySource;

    public override bool RuleMatch(int neighbor, TileBase tile) {
        if (edit) {
            int neighborCount = 47;
            int neighborsInternal = 47;
            if (m_TilingRules.Count() < neighborCount + neighborsInternal) {
                m_TilingRules.Add(m_TilingRules[m_TilingRules.Count() - neighborsInternal].Clone());
            }
        }

        switch (neighbor) {
            case Neighbor.None: {
                // match if the other tiles does not have the same underlying tile (e.g. unused copy bricks become question blocks)
                return !fullTiles.Contains(tile);
            }
            case Neighbor.Full: {
                return fullTiles.Contains(tile);
            }

            case Neighbor.StyleSMB: {
                return GameManager.gamestyle == "SMB";
            }
            case Neighbor.StyleSMAS: {
                return GameManager.gamestyle == "SMAS";
            }
            case Neighbor.StyleSMB3: {
                return GameManager.gamestyle == "SMB3";
            }

            case Neighbor.EditorOnly: {
                return !Application.isPlaying;
            }
        }

        return base.RuleMatch(neighbor, tile);
    }
}
