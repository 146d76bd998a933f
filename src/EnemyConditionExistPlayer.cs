/*
 * An enemy condition that passes when a search strategy detects a player. The condition holds one
 * ISearch and forwards each check to it. SearchLine walks straight ahead from the enemy.
 * SearchCross walks front, back and both sides, and on a hit stores the found player as
 * enemy.target. SearchArea compares each player's offset with a radius and a height allowance. The
 * two walking searches step cell by cell over the terrain, rising or dropping per step within the
 * enemy's climb and fall heights when these are enabled.
 */
using UnityEngine;

public class EnemyConditionExistPlayer : IEnemyCondition
{
    private ISearch _search = null;

    public EnemyConditionExistPlayer(ISearch search)
    {
        _search = search;
    }

    public bool isEnable(Enemy enemy, IEnemyProcess process)
    {
        // With no search configured the condition never passes.
        if (_search == null)
        {
            return false;
        }

        return _search.isExist(enemy);
    }

    public class SearchLine : ISearch
    {
        private int _distance = 0;
        private bool _canClimb = false;
        private bool _canFall = false;

        public SearchLine(int distance, bool canClimb, bool canFall)
        {
            _distance = distance;
            _canClimb = canClimb;
            _canFall = canFall;
        }

        public bool isExist(Enemy enemy)
        {
            Map map = enemy.map;
            IntVector3 idx = enemy.idx;

            IntVector3 forward = enemy.forward;

            int canClimbHeight = (_canClimb ? enemy.canClimbHeight : 0);
            int canFallHeight = (_canFall ? enemy.canFallHeight : 0);
            // Heights are tried from canFallHeight below to canClimbHeight above the current
            // level; for example, climb 1 and fall 2 give checkHeight 4, covering y-2 to y+1.
            int checkHeight = canClimbHeight + canFallHeight + 1;

            for (int distance = 0; distance < _distance; ++distance)
            {
                idx += forward;
                // Start one below the lowest candidate, because the inner loop raises y before
                // each test.
                idx.y -= (canFallHeight + 1);

                bool isFound = false;
                for (int height = 0; height < checkHeight; ++height)
                {
                    ++idx.y;
                    // A height counts only with a ridable block underneath and room for
                    // enemy.height; unusable heights are skipped and the next one up is tried.
                    if (EnemyUtils.isExistRidabbleBlock(map, idx.x, idx.y - 1, idx.z) == false)
                    {
                        continue;
                    }

                    if (EnemyUtils.isEmpty(enemy.map, idx, enemy.height) == false)
                    {
                        continue;
                    }

                    // The first usable height settles this step: either it holds a player or the
                    // scan stops rising here.
                    Map.MapElement mapElement = map.getMapElement(idx);
                    if (mapElement == null)
                    {
                        break;
                    }

                    if (mapElement.isExistPlayer == false)
                    {
                        break;
                    }

                    isFound = true;
                    break;
                }

                if (isFound)
                {
                    return true;
                }

                // idx.y stays where the inner loop stopped and the next step starts from there, so
                // the walk follows the terrain; a blocked cell ends the whole search.
                if (EnemyUtils.isEmpty(enemy.map, idx, enemy.height) == false)
                {
                    return false;
                }
            }

            return false;
        }
    }

    public class SearchCross : ISearch
    {
        private int _distance = 0;
        private bool _canClimb = false;
        private bool _canFall = false;

        public SearchCross(int distance, bool canClimb, bool canFall)
        {
            _distance = distance;
            _canClimb = canClimb;
            _canFall = canFall;
        }

        public bool isExist(Enemy enemy)
        {
            Map map = enemy.map;

            IntVector3 forward = enemy.forward;
            int canClimbHeight = (_canClimb ? enemy.canClimbHeight : 0);
            int canFallHeight = (_canFall ? enemy.canFallHeight : 0);
            int checkHeight = canClimbHeight + canFallHeight + 1;
            // Crossing with -Y gives the same perpendicular as EnemyDef RIGHT, so the four
            // directions are front, back, right and left.
            IntVector3 crossForward = IntVector3.cross(forward, -IntVector3.AXIS_Y);
            IntVector3[] crossForwards = new IntVector3[4]{forward, -forward, crossForward, -crossForward};

            for (int i = 0; i < crossForwards.Length; ++i)
            {
                // Each direction restarts from the enemy's own cell.
                IntVector3 idx = enemy.idx;
                IntVector3 dir = crossForwards[i];

                for (int distance = 0; distance < _distance; ++distance)
                {
                    idx += dir;
                    idx.y -= (canFallHeight + 1);

                    bool isFound = false;
                    IEnemyTarget findTarget = null;
                    for (int height = 0; height < checkHeight; ++height)
                    {
                        ++idx.y;
                        if (EnemyUtils.isExistRidabbleBlock(map, idx.x, idx.y - 1, idx.z) == false)
                        {
                            continue;
                        }

                        if (EnemyUtils.isEmpty(map, idx, enemy.height) == false)
                        {
                            continue;
                        }

                        Map.MapElement mapElement = map.getMapElement(idx);
                        if (mapElement == null)
                        {
                            break;
                        }

                        if (mapElement.isExistPlayer == false)
                        {
                            break;
                        }

                        // Picks the lowest of the eight slots marked in the cell whose player
                        // exists; findTarget stays null if none of them resolves.
                        for (int j = 0; j < 8; ++j)
                        {
                            if (mapElement.isExist(j) == false)
                            {
                                continue;
                            }

                            findTarget = enemy.player.getPlayer(j);
                            if (findTarget == null)
                            {
                                continue;
                            }

                            break;
                        }

                        isFound = true;
                        break;
                    }

                    if (isFound)
                    {
                        // Unlike SearchLine, a hit here also updates enemy.target.
                        enemy.target = findTarget;
                        return true;
                    }

                    // Only this direction ends when the reached cell has no floor or no room; the
                    // remaining directions are still walked.
                    if ((EnemyUtils.isExistRidabbleBlock(map, idx.x, idx.y - 1, idx.z) == false) || (EnemyUtils.isEmpty(map, idx, enemy.height) == false))
                    {
                        break;
                    }
                }
            }

            return false;
        }
    }

    public class SearchArea : ISearch
    {
        private int _sqrDistance = 0;
        private bool _canClimb = false;
        private bool _canFall = false;

        public SearchArea(int distance, bool canClimb, bool canFall)
        {
            // The distance is kept squared and compared with distVec.sqrtMagnitude below.
            _sqrDistance = distance * distance;
            _canClimb = canClimb;
            _canFall = canFall;
        }

        public bool isExist(Enemy enemy)
        {
            for (int i = 0; i < 8; ++i)
            {
                Player player = enemy.player.getPlayer(i);
                if (player == null)
                {
                    continue;
                }

                IntVector3 distVec = player.idx - enemy.idx;

                // 円形に距離があるか
                if (distVec.sqrtMagnitude >= _sqrDistance)
                {
                    continue;
                }

                // 高さを考慮を計算
                int distSum = Mathf.Abs(distVec.x) + Mathf.Abs(distVec.z);
                // The allowed drop grows with horizontal Manhattan distance: canFallHeight 1 and a
                // player at dx 2, dz -1 give distSum 3, so a player up to 3 cells below passes;
                // with _canFall off, any player below is rejected.
                int fallHeight = _canFall ? (enemy.canFallHeight * distSum) : 0;

                // 落下可能成分の考慮
                if (distVec.y < -fallHeight)
                {
                    continue;
                }

                // Climbing works the same way; with _canClimb off, any player above is rejected.
                int climbHeight = _canClimb ? (enemy.canClimbHeight * distSum) : 0;

                // 上昇可能成分の考慮
                if (distVec.y > climbHeight)
                {
                    continue;
                }

                // Returns on the first qualifying slot and leaves enemy.target unchanged.
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Strategy the condition delegates to; it reports whether a player is detected for the given
    /// enemy.
    /// </summary>
    public interface ISearch
    {
        bool isExist(Enemy enemy);
    }
}
