using System;
using System.Collections.Generic;
using System.Linq;
using Holoville.HOTween;
using UnityEngine;


/// <summary>
/// Уровень. Запуск, состояние и т.д.
/// </summary>
public class LevelManager : MonoBehaviourExtension
{
    #region Публичные

    /// <summary>
    /// Изображения красного столба пикселя (случай неожиданной брони)
    /// </summary>
    public GameObject pixelPoleRed;
    /// <summary>
    /// Изображения жёлтого столпа пикселя (случай использования жёлтой линии)
    /// </summary>
    public GameObject pixelPoleYellow;
    /// <summary>
    /// Начало линии
    /// </summary>
    public event Action<int, Vector2> event_StartLine;
    /// <summary>
    /// Перемещение линии
    /// </summary>
    public event Action<int, Vector2> event_MoveLine;
    /// <summary>
    /// Разрыв линии
    /// </summary>
    public event Action<int, Vector2> event_BreakLine;
    /// <summary>
    /// Завершение линии
    /// </summary>
    public event Action<int, Vector2> event_FinishLine;
    /// <summary>
    /// Линия пересекла врага
    /// </summary>
    public event Action<int, GameObject, Collider> event_CastEnemy;
    /// <summary>
    /// Была обрезка зоны
    /// </summary>
    public event Action<int> event_CutZone;
    /// <summary>
    /// Перед обрезкой зоны: может ли объект прервать линию
    /// </summary>
    public event Func<int, GameObject, bool> event_PrepareCutZone;
    
    /// <summary>
    /// Вероятность выпадения бонуса
    /// </summary>
    public static readonly float BONUS_CHANGE = 1.2f;
    /// <summary>
    /// Максимально может быть бонусов
    /// </summary>
    public static readonly int BONUS_MAX = 4;
    /// <summary>
    /// Максимально может быть звёзд
    /// </summary>
    public static readonly int STAR_MAX = 3;
    /// <summary>
    /// Скорость анимации пикселей при обрезке
    /// </summary>
    public static readonly float SPEED_PIXEL_ANIM = 600f;
    /// <summary>
    ///  Размер пикселя
    /// </summary>
    public static readonly int PIXEL_SIZE = GridLevel.PIXEL_SIZE;
    /// <summary>
    ///  Размер пикселя - диагональ (теорема пифагора)
    /// </summary>
    public static readonly float PIXEL_SIZE_DIAGONAL = Mathf.Sqrt(2f) * LevelManager.PIXEL_SIZE;
    /// <summary>
    /// Время на расчёт кооперативов
    /// </summary>
    public static readonly float CE_TIMER_COUNTER = 5f;
    /// <summary>
    /// Задержка анимаций эффекта брони
    /// </summary>
    public static readonly float DELAY_ARMOR_ANIM = 0.1f;
    /// <summary>
    /// Достигнуть острова. Требовательно колличество пикселей для исчезновения (скорость исчезновения)
    /// </summary>
    public static readonly int ZONE_PIXEL_REMOVE_TICK = 10;
    /// <summary>
    /// Время цикла анимации сильного пикселя окружённого пустотой
    /// </summary>
    public static readonly float ANIM_PERIMETER_STRONG_TIME = 0.3f;

    /// <summary>
    /// Контейнер врагов для создания
    /// </summary>
    protected Transform enemyContainer;
    /// <summary>
    /// Иммортальность, ограничивает жизнь
    /// </summary>
    [HideInInspector]
    public bool isImmortalityEnemyUnitLock;
    /// <summary>
    /// Используется ли стартовый бонус во время старта?
    /// </summary>
    public bool isUseStartBonus;
    /// <summary>
    /// Уже был спавн кристала? В случае уже был, то не нужно по новой создавать.
    /// </summary>
    public bool isCrystalAlreadyGenerate;


    #endregion


    #region Внутреннее состояние

    /// <summary>
    /// Начата прорезка левел линии (линий несколько)
    /// </summary>
    private Dictionary<int, TouchDetail> _touchLines = new Dictionary<int, TouchDetail>();
    /// <summary>
    /// Бонусы активные
    /// </summary>
    private List<BonusDetail> _bonus = new List<BonusDetail>();
    /// <summary>
    /// Множитель для добавления очков сразу
    /// </summary>
    private int _scoreMul = 1;
    /// <summary>
    /// Множитель скорости времени
    /// </summary>
    private float _timeScale = 1f;
    /// <summary>
    /// Цвет уровня
    /// </summary>
    private Color? _levelColor;

    /// <summary>
    /// Звук тиков счётчика очков
    /// </summary>
    private Track _trackScore;
    /// <summary>
    /// Получены ли звезды
    /// </summary>
    private bool[] _stars = new bool[STAR_MAX];
    /// <summary>
    /// Данные уровня
    /// </summary>
    private GridLevel _gridLevel;
    /// <summary>
    /// Поставили на паузу
    /// </summary>
    private bool _isPause;
    /// <summary>
    /// Игра выиграна и можно запускать анимацию + обсчитывать очки
    /// </summary>
    private bool _isWinGame;
    /// <summary>
    /// Игра закончена (вне зависимости от исхода)
    /// </summary>
    private bool _isFinishGame;
    /// <summary>
    /// Список остров на удаление
    /// </summary>
    private List<List<IntVector2>> _zonesToRemove = new List<List<IntVector2>>();
    /// <summary>
    /// Пиксели сильные окружённые пустотой - таймер значит миганию эффекта
    /// </summary>
    private List<IntVector2> _animPerimeterEffectPixelStrong = new List<IntVector2>();
    /// <summary>
    /// Пиксели анимируемые колличества
    /// </summary>
    private int _scoreToAdd;
    /// <summary>
    /// Таймер для анимации пикселей сильных
    /// </summary>
    private float _animStrongTime;
    /// <summary>
    /// Очки, необходимые для получения звезды
    /// </summary>
    private int _needScoreToStar;
    /// <summary>
    /// Текущий уровень
    /// </summary>
    private static int _currentLevel;
    /// <summary>
    /// Список тачей, когда тач не доступен для начала нового, ибо он на особенной линии и был потрачен. И тач не даёт начать линию.
    /// </summary>
    private List<int> _ignoreTouchs = new List<int>();
    /// <summary>
    /// Выбранная линия
    /// </summary>
    private Labels.TypeLine _selectLine;
    /// <summary>
    /// Выбранный цвет линии
    /// </summary>
    private Color _selectColorLine;
    /// <summary>
    /// Можно ли кроить несколькими линиями?
    /// </summary>
    private bool _isUseMultiLine;
    /// <summary>
    /// Готова ли линия к использованию? Она многоразовая линия и готова ли к использованию?
    /// </summary>
    private bool _isReadyLineSpecial = true;
    #endregion

    #region SINGLTON
    private void OnAwake()
    {

        // Контейнер врагов
        enemyContainer = RefGameObject.GetRef("Enemy").transform;
        // Игровое поле
        _gridLevel = Ref.gridLevel;
        // Можно ли использовать мульти линии
        _isUseMultiLine = Ref.iap.isMultiline;
        // Указываем какая линия используется
        _selectLine = (Labels.TypeLine)PlayerPrefs.GetInt("selectLine", 0);
        // First throws if colorLines has no entry for the saved line type.
        _selectColorLine = Labels.colorLines.First(p => p.Item1 == _selectLine).Item2;
    }
    #endregion
    private void OnStart()
    {
        // Touch input starts line cutting.
        UseTouchEventExtension(); // Тач используется для начала прорезки

        // Раз в 5 секунд обсчитать
        Invoke(() => _CooperateEnemy_TimerCount_Event(), CE_TIMER_COUNTER);

        _GenerationUnit();
        // Очки, необходимые для получения звезды

        int bonusCount = Enemy.enemyInsts.Where(x => x.isBonus).Count();

        // The score for the score star is the star-counting enemy scores plus one point per pixel,
        // scaled by a factor that depends on the level and on the number of bonus enemies. It must
        // run after _GenerationUnit so the new enemies are counted.
        this._needScoreToStar = Mathf.RoundToInt(
            (
                FindObjectsOfType<Enemy>().Sum(x => x.isLevelScoreStar ? x.score : 0) +
                _gridLevel.pixelAllCounter
            ) *
            Labels.GetStarScoreFactor(currentLevel, bonusCount)
        );

    }

    /// <summary>
    /// Генерация юнитов
    /// </summary>
    private void _GenerationUnit()
    {
        // Какие юниты нужно добавить
        GenerationLevel.UnitGeneration[] unitGenerations = null;
        // Тек. объект куда добавлять
        Transform unitParent = RefGameObject.GetRef("Enemy").transform;
        // Есть ли генерация для этого уровня
        if (Labels.GetLevelDetail_IsGenerate(currentLevel))
        {
            GenerationLevel.GenerationUnitSetting setting = new GenerationLevel.GenerationUnitSetting();
            setting.grid = this._gridLevel.getNativeGrid;
            setting.rand = Labels.randomUnit;

            // Once star 0 of this level is held, standing-star units are left out of generation,
            // so that star cannot show up again.
            if (Ref.storage.GetStar(currentLevel, 0))
            {
                setting.units = Labels.enemes.Where(x => currentLevel >= x.requireLevelMin && currentLevel <= x.requireLevelMax && (x.isGen && x.type != Labels.EnemyDetail.Type.STAR_STAND || x.type == Labels.EnemyDetail.Type.QBLOCK)).ToArray();
            }
            else
            {
                setting.units = Labels.enemes.Where(x => currentLevel >= x.requireLevelMin && currentLevel <= x.requireLevelMax && (x.isGen || x.type == Labels.EnemyDetail.Type.QBLOCK)).ToArray();
            }

            setting.minDistanceCastle = 10;
            setting.sizeCrossCastle = 4;
            setting.groupMin = 2;
            setting.groupMax = 3;
            // Levels from 295 upward allow 30 units instead of 15.
            setting.unitMax = currentLevel < 295 ? 15 : 30;
            setting.summaryDifficult = this.difficult;
            // Maps difficulty to a curve from 0.6 up to 2.0 at the maximum difficulty. For
            // example, difficulty 50 with a maximum of 65 gives 50/65*1.4+0.6, about 1.68.
            setting.difficultCurve = this.difficult / this.difficultMax * 1.4f + 0.6f;
            // About 90 percent of levels get 1 to 3 question blocks, and the rest get none.
            setting.qblock = ClassExtension.NextFloat(Labels.randomQBlock) > 0.1f ? ClassExtension.Range(Labels.randomQBlock, 1, 3) : 0;

            unitGenerations = GenerationLevel.GenerationUnit(setting);
        }
        else
        {
            bool isGenStare = false;
            unitGenerations = new GenerationLevel.UnitGeneration[_gridLevel.anchor.Count];

            // Всегда будут крепости (юниты default)
            for (int i = 0; i < unitGenerations.Length; i++)
            {
                Tuple<int, IntVector2> anchor = _gridLevel.anchor[i];
                switch (anchor.Item1)
                {
                    case 0: // Русь
                    case 1: // Тевтонцы
                    case 2: // Звезда
                        // Units placed on anchors are moved one cell right and one cell up from
                        // the anchor.
                        unitGenerations[i].gridPos = anchor.Item2 + new IntVector2(1, 1); // Сдвиг на 1 в право вверх
                        Labels.LevelDetail levelData = Labels.GetLevelDetail(currentLevel);
                        if (levelData != null)
                        {
                            if (anchor.Item1 == 0)
                            {
                                unitGenerations[i].unit = new Labels.EnemyDetail()
                                {
                                    prefab = levelData.defaultUnit0
                                };
                            }
                            else if (anchor.Item1 == 1)
                            {
                                unitGenerations[i].unit = new Labels.EnemyDetail()
                                {
                                    prefab = levelData.defaultUnit1
                                };
                            }
                            else if (anchor.Item1 == 2 && isGenStare == false && !Ref.storage.GetStar(currentLevel, 0))
                            {
                                unitGenerations[i].unit = Labels.enemes.First(x => x.type == Labels.EnemyDetail.Type.STAR_STAND);
                                isGenStare = true;
                            }
                        }
                        break;
                }
            }

            // If the layout placed no standing star and star 0 is not yet earned, one is generated
            // at random.
            if (isGenStare == false && !Ref.storage.GetStar(currentLevel, 0))
            {
                GenerationLevel.GenerationUnitSetting setting = new GenerationLevel.GenerationUnitSetting();
                setting.grid = this._gridLevel.getNativeGrid;
                setting.rand = Labels.randomUnit;
                setting.units = Labels.enemes.Where(x => x.type == Labels.EnemyDetail.Type.STAR_STAND).ToArray();
                setting.qblock = 0;

                unitGenerations = unitGenerations.Concat(GenerationLevel.GenerationUnit(setting)).ToArray();
            }

            // Враги уровня, расставляемые случайно по карте
            Labels.LevelDetail dataLayout = Labels.GetLevelDetail(currentLevel);
            // Up to two extra unit kinds are scattered at random, each with its own count. A null
            // prefab skips that kind.
            int[] countUnit = new int[] { dataLayout.randomPosUnitCount1, dataLayout.randomPosUnitCount2 };
            GameObject[] unitsPos = new GameObject[] { dataLayout.randomPosUnit1, dataLayout.randomPosUnit2 };
            for (int i = 0; i < countUnit.Length; i++)
            {
                if (unitsPos[i] != null)
                {
                    GenerationLevel.GenerationUnitSetting setting = new GenerationLevel.GenerationUnitSetting();
                    setting.grid = this._gridLevel.getNativeGrid;
                    setting.rand = Labels.randomUnit;
                    setting.groupMin = 2;
                    setting.groupMax = 2;
                    setting.unitMax = countUnit[i];
                    setting.summaryDifficult = 1000;
                    setting.qblock = 0;
                    setting.units = new Labels.EnemyDetail[] { new Labels.EnemyDetail() { prefab = unitsPos[i], type = Labels.EnemyDetail.Type.PINGPONG, slotUnitRequire = 1 } };

                    unitGenerations = unitGenerations.Concat(GenerationLevel.GenerationUnit(setting)).ToArray();
                }
            }
        }

        #region Генерация юнитов (ДИАПАЗОН УРОВНЕЙ)
        if (unitGenerations.Length > 0)
        {
            foreach (GenerationLevel.UnitGeneration unitGenerate in unitGenerations)
            {
                // Entries without a unit, such as anchor types not listed above, are skipped.
                if (unitGenerate.unit != null && unitGenerate.unit.prefab != null)
                {
                    Transform current = (Instantiate(unitGenerate.unit.prefab) as GameObject).transform;
                    current.parent = unitParent;
                    current.position = _gridLevel.GetGlobalByLocal(unitGenerate.gridPos);
                }
            }

            // Движущаяся звезда
            if (Ref.storage.GetStar(currentLevel, 1) == false)
            {
                Labels.EnemyDetail star = Labels.enemes.FirstOrDefault(x => x.type == Labels.EnemyDetail.Type.STAR_MOVE);
                if (star != null)
                {
                    // A moving star cannot be placed on a standing or moving star, and it is
                    // skipped when no other unit exists.
                    GenerationLevel.UnitGeneration[] exSelect = unitGenerations.Where(x => x.unit != null && x.unit.type != Labels.EnemyDetail.Type.STAR_STAND && x.unit.type != Labels.EnemyDetail.Type.STAR_MOVE).ToArray();
                    if (exSelect.Length > 0)
                    {
                        GenerationLevel.UnitGeneration selected = exSelect[Labels.randomStar.Next(exSelect.Length)];
                        Transform current = (Instantiate(star.prefab) as GameObject).transform;
                        current.parent = unitParent;
                        current.position = _gridLevel.GetGlobalByLocal(selected.gridPos);
                    }
                }
            }
            #endregion
        }
    }

    /// <summary>
    /// Враги которых можно объединить в одну группу, через время
    /// </summary>
    private void _CooperateEnemy_TimerCount_Event()
    {
        if (CooperateEnemy.insts.Count > 1)
        {
            // Считаем центр
            Vector3 center = Vector3.zero;
            foreach (CooperateEnemy inst in CooperateEnemy.insts)
            {
                center += inst.transform.position;
            }
            center /= CooperateEnemy.insts.Count;
            // Задаём цель
            foreach (CooperateEnemy inst in CooperateEnemy.insts)
            {
                inst.MoveTo(center);
            }
            // Считаем через к-ть секунд, заново.
            Invoke(() => _CooperateEnemy_TimerCount_Event(), CE_TIMER_COUNTER);
        }
    }

    public void BreakTouchLine(int id)
    {
        TouchDetail startTouch;
        // A line is broken only once. Repeated hits on an already broken line do not cost extra
        // lives.
        if (_touchLines.TryGetValue(id, out startTouch) && startTouch.isBreak == false)
        {
            startTouch.isBreak = true;
            TryDie();
        }
    }

    /// <summary>
    /// Вызывается, когда происходит потеря жизней? (брейк зоны или другое аналогичное событие)
    /// </summary>
    public void TryDie()
    {
        // Damage is absorbed in a fixed order. A ready red line is spent first, then a "life"
        // bonus. Only when neither is left does the level fail, and a repeated call after the fail
        // does nothing.
        if (_selectLine == Labels.TypeLine.RED && _isReadyLineSpecial)
        {
            _isReadyLineSpecial = false;
            Ref.sound.PlaySfx("RemoveLifeBonus", 1f);
        }
        else if (IsActiveBonus("life"))
        {
            RemoveActiveBonus("life");
        }
        else if (_isFinishGame == false)
        {
            _isFinishGame = true;
            Reference.Get<GameScreen>().FailScreen();
            // A fail resets both streak achievements, so they only count wins made in a row
            // without failing.
            Ref.achi.ResetAchievement(AchievementsManager.AchievementType.LEVEL_WIN_WITHOUT_FAIL);
            Ref.achi.ResetAchievement(AchievementsManager.AchievementType.LEVEL_NOT_USE_BONUS);
            Ref.music.Stop();
        }
    }
    /// <summary>
    /// Возобновить игру, пользователь должен смотреть ролик
    /// </summary>
    public void ReverseFailScreen()
    {
        Reference.Get<GameScreen>().ReverseFailScreen();
        // Clears the finish flag so play and line cuts work again after the fail screen is
        // reversed. _isWinGame is not touched.
        _isFinishGame = false;
    }

    /// <summary>
    /// Обновление кадра
    /// </summary>
    private void OnUpdate()
    {
        if (isPlay)
        {
            List<TouchDetail> touchLines = new List<TouchDetail>();
            foreach (KeyValuePair<int, TouchDetail> pair in  _touchLines)
            {
                touchLines.Add(pair.Value);
            }
            // попадание линии на врага
            foreach (TouchDetail startTouch in touchLines)
            {
                GameObject[] raycast = _RayCast(startTouch.startPoint, startTouch.endPoint);
                foreach (GameObject beated in raycast)
                {
                    if (event_CastEnemy != null && beated != null)
                    {
                        GameObject root = _GetRootEnemy(beated);
                        if (root != null)
                        {
                            event_CastEnemy(startTouch.fingerId, root, beated.collider);
                        }
                        else
                        {
                            event_CastEnemy(startTouch.fingerId, beated, beated.collider);
                        }
                    }
                }
            }

            // отсчёт бонусов
            for (int i = 0; i < _bonus.Count;i++)
            {
                var bouns = _bonus[i];
                if (bouns.isTime)
                {
                    bouns.time -= deltaTime;
                    if (bouns.time <= 0f)
                    {
                        RemoveActiveBonus(bouns.id);
                    }
                }
            }

            // победил
            if (Reference.Get<GameScreen>().completeBar01 >= 1f && !_isWinGame && !_isFinishGame)
            {
                _isWinGame = true;
                _isFinishGame = true;
                // Bonuses still active at the win are turned into flying score sprites one at a
                // time. This happens before the star check so their score is counted in it.
                _WinnerAddBonus();
                Reference.Get<GameScreen>().PreWinScreen();
                Reference.Get<LevelObjects>().AnimateFadeOut();
                Ref.music.Stop();
            }

            // Добавление звёзд
            if (_isWinGame && Reference.Get<GameScreen>().isAllBonusAdd && this.isNotScoreToCounter)
            {
                // Star index 2 is the score star. The first two stars are set elsewhere through
                // SetStar.
                this.SetStar(2, Reference.Get<GameScreen>().score >= this.needScoreToStar);
                // New stars are counted before the storage below is written. After the write,
                // GetStar from storage would report them as already held and the count would come
                // out as zero.
                int countWin = 0;
                for (int i = 0; i < STAR_MAX; i++)
                {
                    if (!Ref.storage.GetStar(currentLevel, i) && Ref.level.GetStar(i))
                    {
                        countWin++;
                    }
                }

                // Progress only advances when replaying the furthest level, and only when the
                // stars earned this run, the score star included, are enough to open the next
                // level. The streak achievements count only such a run, and never on levels below 5.
                if (currentLevel >= Ref.storage.levelComplete && Labels.IsLevelOpen(Ref.storage.levelComplete + 1, countWin))
                {
                    if (currentLevel >= 5)
                    {
                        if (!isUseStartBonus)
                        {
                            Ref.achi.IncrementAchievement(AchievementsManager.AchievementType.LEVEL_NOT_USE_BONUS, 1);
                        }
                        Ref.achi.IncrementAchievement(AchievementsManager.AchievementType.LEVEL_WIN_WITHOUT_FAIL, 1);
                    }
                    Ref.storage.levelComplete++;
                }
                else if (Labels.IsEndBarrier(currentLevel))
                {
                    Ref.storage.nextLevelCompleteBarrier = Ref.storage.levelComplete;
                }

                Reference.Get<GameScreen>().WinScreen();
                if (Reference.Get<GameScreen>().score > Ref.storage.GetLevelScore(Ref.level.currentLevel))
                {
                    Ref.storage.SetLevelScore(Ref.level.currentLevel, Reference.Get<GameScreen>().score);
                }
                // Stars already in storage are never overwritten, so replaying a level can add
                // stars but never take any away.
                for (int i = 0; i < STAR_MAX; i++)
                {
                    if (!Ref.storage.GetStar(currentLevel, i))
                    {
                        Ref.storage.SetStar(currentLevel, i, this.GetStar(i));
                    }
                }
                Ref.achi.SetAchievement(AchievementsManager.AchievementType.ALL_STAR_COLLECT, Ref.storage.GetStarTotal());
                Ref.achi.SetAchievement(AchievementsManager.AchievementType.COMPLETE_ALL_LEVEL, Ref.storage.levelComplete);
            }

            _TickRemoveZone();
            _TickRemoveStrong();

            if (_gridLevel.pixelCounter == 0)
            {
                Ref.achi.SetAchievement(AchievementsManager.AchievementType.CUT_ALL_PIXELS, 1);
            }
        }
    }

    private GameObject _GetRootEnemy(GameObject start)
    {
        Transform current = start.transform;
        while (current != null && current.GetComponent<Enemy>() == null)
        {
            current = current.parent;
        }
        return current == null ? null : current.gameObject;
    }

    private Vector2 _GetNearCutPositionWorld(Vector2 positionWorld)
    {
        Vector2 resultPixel;
        // меняем позицию касания на пиксель
        if (_gridLevel.IsPixel(positionWorld) && _gridLevel.GetNearFreePixel(positionWorld, out resultPixel))
        {
            positionWorld = resultPixel;
        }
        return positionWorld;
    }

    /// <summary>
    /// Добавить активные бонусы старта уровня
    /// </summary>
    private void _WinnerAddBonus()
    {
        // Takes the first active bonus each time and removes it. When more remain, it calls itself
        // again after 0.1 s, so bonus sprites fly out one after another until the list is empty.
        if (_bonus.Count > 0)
        {
            BonusDetail bonusData = _bonus[0];
            int score = Labels.bonus.First(x => x.id == bonusData.id).score;
            // FirstOrDefault can return null here if the screen shows no icon for this bonus id.
            // In that case the .icon access throws.
            Vector3 fromPosition = Reference.Get<GameScreen>().GetBonus().FirstOrDefault(x => x.id == bonusData.id).icon.transform.position;

            tk2dSprite sprite = Ref.pool.Spawn(Ref.app.pixelScore.transform, fromPosition, Quaternion.identity).GetComponent<tk2dSprite>();
            int frame = 0;
            // Sprite frame depends on the score: below 100 uses frame 0, 100 to 149 uses frame 1,
            // and 150 or more uses frame 2.
            if (score >= 100 && score < 150)
            {
                frame = 1;
            }
            else if (score >= 150)
            {
                frame = 2;
            }
            sprite.GetComponent<tk2dSpriteAnimator>().SetFrame(frame);
            sprite.scale = Vector3.one * 2;
            _AnimatePixelToScoreCounter(sprite, Reference.Get<GameScreen>().scoreTranform.position, score, sprite.SortingOrder, 0.5f);

            RemoveActiveBonus(bonusData.id);

            if (_bonus.Count > 0)
            {
                Invoke(() => _WinnerAddBonus(), 0.1f);
            }
        }
    }

    protected override MonoBehaviourInput.ReturnTouchState OnTouch_Began(Touch t)
    {
        // Without the multiline option, only one line may be drawn at a time.
        if (_isUseMultiLine || (!_isUseMultiLine && _touchLines.Count == 0))
        {
            if (isPlay && !isFinishGame)
            {
                // A finger marked as ignored is turned away once on its next touch start and then
                // released.
                if (_ignoreTouchs.Contains(t.fingerId)) // проверяем на игнорирование касание
                {
                    _ignoreTouchs.Remove(t.fingerId);
                    return MonoBehaviourInput.ReturnTouchState.NOTHING;
                }

                // A touch on a pixel is moved to the nearest free spot, so a line can start at the
                // edge of the field.
                Vector2 positionWorld = _GetNearCutPositionWorld(ClassExtension.PositionWorld(t).To2());
                GridLevel.GridPixel pixel = _gridLevel.GetPixelByGlobal(positionWorld);
                // Если есть значит есть причина для начала линии
                if (!pixel.isExists || (_selectLine == Labels.TypeLine.GREEN && pixel.isBuild && pixel.isExists))
                {
                    if (!_touchLines.ContainsKey(t.fingerId))
                    {
                        _touchLines.Add(t.fingerId, new TouchDetail(t.fingerId, positionWorld));
                        // Sets the end point and raises the move event at once, so the line is
                        // never zero-length for a frame.
                        OnTouch_Moved(t); // сразу же смещаем

                        if (event_StartLine != null)
                        {
                            event_StartLine(t.fingerId, positionWorld);
                        }
                    }
                    return MonoBehaviourInput.ReturnTouchState.ADD_WATCH;
                }
            }
        }
        return MonoBehaviourInput.ReturnTouchState.NOTHING;
    }

    /// <summary>
    /// Игнорировать тач
    /// </summary>
    /// <param name="fingerId"></param>
    public void IgnoreTouch(int fingerId)
    {
        _ignoreTouchs.Add(fingerId);
    }

    /// <summary>
    /// Перетаскивание
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
    protected override MonoBehaviourInput.ReturnTouchState OnTouch_Exists(Touch t)
    {
        Vector2 touchPositionWorld = ClassExtension.PositionWorld(t).To2();

        TouchDetail touch;
        _touchLines.TryGetValue(t.fingerId, out touch);

        // When the game is paused or finished, broken lines are discarded and other lines are
        // finished. OnTouch_Finish then skips the cut because isFinishGame is set, but it still
        // raises event_FinishLine.
        if (isFinishGame || !isPlay)
        {
            if (touch != null)
            {
                if (touch.isBreak) // если поймали на брейке, то очищаем, для других настроено
                {
                    if (event_BreakLine != null)
                    {
                        event_BreakLine(t.fingerId, touchPositionWorld);
                    }
                    _touchLines.Remove(t.fingerId);
                }
                else // завершение игры
                {
                    OnTouch_Finish(t);
                }
            }
            return MonoBehaviourInput.ReturnTouchState.REMOVE_WATCH;
        }

        if (touch != null)
        {
            if (touch.isBreak) // если поймали на брейке, то очищаем
            {
                if (event_BreakLine != null)
                {
                    event_BreakLine(t.fingerId, touchPositionWorld);
                }
                _touchLines.Remove(t.fingerId);
                return MonoBehaviourInput.ReturnTouchState.REMOVE_WATCH;
            }

            touch.endPoint = touchPositionWorld;

            if (event_MoveLine != null)
            {
                event_MoveLine(t.fingerId, touchPositionWorld);
            }
        }
        return MonoBehaviourInput.ReturnTouchState.NOTHING;
    }

    /// <summary>
    /// Отрыв пальца от экрана
    /// </summary>
    /// <param name="t"></param>
    protected override void OnTouch_Finish(Touch t)
    {
        TouchDetail startTouch;
        if (_touchLines.TryGetValue(t.fingerId, out startTouch))
        {
            if (startTouch.isBreak) // если поймали на брейке, то игнорируем
            {
                if (event_BreakLine != null)
                {
                    event_BreakLine(t.fingerId, ClassExtension.PositionWorld(t).To2());
                }
            }
            else
            {
                // The end point is moved to a free spot the same way as the start point, so ending
                // on the field edge still counts.
                startTouch.endPoint = _GetNearCutPositionWorld(ClassExtension.PositionWorld(t).To2());
                if (!isFinishGame)
                {
                    _CutByLines(startTouch);
                }

                if (event_FinishLine != null)
                {
                    event_FinishLine(t.fingerId, startTouch.endPoint);
                }
            }
            // The line is removed whether it was cut, broken or skipped, so the finger can start a
            // new one.
            _touchLines.Remove(t.fingerId);
        }
    }

    /// <summary>
    /// Разделение линии на несколько, на основе расстояния между точками.
    /// </summary>
    /// <param name="point1"></param>
    /// <param name="point2"></param>
    /// <returns></returns>
    private List<Vector2> _GetSplitLines(Vector2 point1, Vector2 point2)
    {
        List<Vector2> list = new List<Vector2>();
        Vector2 source = point2 - point1;
        // The line is sampled once per PIXEL_SIZE. For example, a length of 35 with PIXEL_SIZE 10
        // gives steps = 3, so points at 0, 10, 20 and 30 are added and then the end point, five in
        // all.
        int steps = Mathf.FloorToInt(source.magnitude / LevelManager.PIXEL_SIZE);
        // A line shorter than one pixel returns an empty list, and _CutByLines then does nothing
        // because conv is empty.
        if (steps > 0)
        {
            Vector2 step = source.normalized * LevelManager.PIXEL_SIZE;
            for (int i = 0; i < steps + 1; i++)
            {
                list.Add(point1 + step * i);
            }
            list.Add(point2);
        }
        return list;
    }

    /// <summary>
    /// Резка указанной области
    /// </summary>
    /// <param name="touch"></param>
    private void _CutByLines(TouchDetail touch)
    {
        List<Vector2> positions = this._GetSplitLines(touch.startPoint, touch.endPoint);

        List<IntVector2> conv = _gridLevel.ConvertToGridPosition(positions);
        GridLevel.GridPixel startPixel = _gridLevel.GetPixelByGlobal(touch.startPoint);
        GridLevel.GridPixel endPixel = _gridLevel.GetPixelByGlobal(touch.endPoint);

        // With the green line, a built pixel counts as empty, so a green line may start or end on
        // built pixels. For any other line, an end on an existing pixel cancels the cut.
        bool isStartExists = startPixel.isExists && !(_selectLine == Labels.TypeLine.GREEN && startPixel.isBuild && startPixel.isExists);
        bool isEndExists = endPixel.isExists && !(_selectLine == Labels.TypeLine.GREEN && endPixel.isBuild && endPixel.isExists);

        // Игнорим
        if (isStartExists || isEndExists || this.IsUnitWantBreakLine(touch))
        {
            return;
        }

        if (conv.Count > 0)
        {
            // Both ends must pass IsOpenDiagonalPixelExs unless the green line is selected, which
            // skips this check.
            if (_gridLevel.IsOpenDiagonalPixelExs(conv[0]) && _gridLevel.IsOpenDiagonalPixelExs(conv[conv.Count - 1]) || _selectLine == Labels.TypeLine.GREEN)
            {
                bool isCutEnd = true;
                bool isSoundCutArmorAlready = false;

                // тут не важно назыается зелёная линия или жёлтая
                GridLevel.GridPixel pixel = _selectLine == Labels.TypeLine.YELLOW ? _gridLevel.GetArmor(conv) : _gridLevel.GetArmorOrStrong(conv);

                #region Всё связанное ч пикселем тестируемым
                // Если на пути броня
                if (pixel.isArmor)
                {
                    // Указываем что не резать
                    isCutEnd = false;
                    // Если есть линия активная, то тратим её.
                    if (selectLine == Labels.TypeLine.BROWN && _isReadyLineSpecial)
                    {
                        // The brown line cuts through armor once per level, and it is used before
                        // the armor bonus. Setting the sound flag keeps "CutPixel" from playing on
                        // top of "CutArmor".
                        _isReadyLineSpecial = false;
                        Ref.sound.PlaySfx("CutArmor", 1f);
                        isSoundCutArmorAlready = true;
                        isCutEnd = true;
                    }
                    else if (IsActiveBonus("armor"))
                    {
                        RemoveActiveBonus("armor");
                        Ref.sound.PlaySfx("CutArmor", 1f);
                        isSoundCutArmorAlready = true;
                        isCutEnd = true;
                    }
                    else
                    {
                        // The blocked armor is shown by pulsing up to 20 connected armor pixels
                        // around the hit point.
                        _AnimatePixelArmor(_gridLevel.GetZoneByCondition(x => x.isArmor, pixel.pos, 20));
                        Ref.sound.PlaySfx("CutNotArmor", 1f);
                    }
                }
                // Если на пути сильный пиксель
                else if (pixel.isStrong)
                {
                    isCutEnd = false;
                    // A strong pixel is not cut. It is queued so _TickRemoveStrong breaks it and
                    // then spreads to its strong neighbours.
                    _animPerimeterEffectPixelStrong.Add(pixel.pos);
                    Ref.sound.PlaySfx("CutStrong", 1f);
                }
                #endregion

                if (isCutEnd)
                {
                    if (!isSoundCutArmorAlready)
                    {
                        Ref.sound.PlaySfx("CutPixel", 1f);
                    }
                    // Pixels on the line are removed first. Only after that does the field split
                    // into islands, so RemoveMoreOneZone sees the new pieces. Apply then commits
                    // the changes to the grid.
                    RemovePixelAndScore(conv);
                    RemoveMoreOneZone();
                    _gridLevel.Apply();
                    if (event_CutZone != null)
                    {
                        event_CutZone(touch.fingerId);
                    }
                }
            }
        }
    }
    public bool IsUnitWantBreakLine(TouchDetail td)
    {
        GameObject[] unit = _RayCast(td.startPoint, td.endPoint);
        foreach (GameObject item in unit)
        {
            if (event_PrepareCutZone != null && item != null && event_PrepareCutZone(td.fingerId, item))
                return true;
        }
        return false;
    }
    /// <summary>
    /// Кроит все остальные острова.
    /// </summary>
    public void RemoveMoreOneZone()
    {
        // Islands still queued go first, so that only what the new cut splits off is measured.
        while (_zonesToRemove.Count > 0) _TickRemoveZone();
        _RemoveMaxZone(_gridLevel.GetZones());
    }

    /// <summary>
    /// Множитель очков
    /// </summary>
    public int scoreMul
    {
        get
        {
            return _scoreMul;
        }
    }

    /// <summary>
    /// За раз отрезаем большой и удаляем ошметки.
    /// </summary>
    /// <param name="zones"></param>
    private void _RemoveMaxZone(List<List<IntVector2>> zones)
    {
        // удалим если есть хоть какое количество местных
        if (zones.Count > 1)
        {
            // максимальное кол-во удаления в фрагменте
            int maxZoneCounter = 0;
            //информация о максимальном фрагменте/острове удаления
            List<IntVector2> selectMaxZone = null;

            // помечаем максимум
            foreach (List<IntVector2> vectors in zones)
            {
                // Strict less-than, so on equal sizes the earlier island wins.
                if (maxZoneCounter < vectors.Count)
                {
                    maxZoneCounter = vectors.Count;
                    selectMaxZone = vectors;
                }
            }

            // отрезаем фрагменты которые не являются указанными максимально
            foreach (List<IntVector2> vectors in zones)
            {
                if (vectors != selectMaxZone)
                {
                    _zonesToRemove.Add(vectors);
                }
            }
        }
    }

    /// <summary>
    /// Кадровая смена сильных пикселей.
    /// </summary>
    private void _TickRemoveStrong()
    {
        if (this._animPerimeterEffectPixelStrong.Count > 0)
        {
            // This uses the scaled deltaTime, so the spread slows down under the slow bonus and
            // stops while paused.
            _animStrongTime += Time.deltaTime;

            // Every 0.3 s, the strong pixels in the queue turn normal, and the queue is then
            // replaced by their strong neighbours. The effect spreads one ring per cycle until no
            // strong neighbour is left.
            if (this._animStrongTime > ANIM_PERIMETER_STRONG_TIME) // по истечении времени цикла
            {
                // сбрасываем таймер
                this._animStrongTime = 0;

                // проигрываем анимации/эфекты
                for (int i = 0; i < this._animPerimeterEffectPixelStrong.Count; i++)
                {
                    IntVector2 position = this._animPerimeterEffectPixelStrong[i];
                    GridLevel.GridPixel pixel = this._gridLevel.GetPixel(position);
                    // A pixel may have been removed or changed since it was queued, so only pixels
                    // still strong are converted.
                    if (pixel.isExists && pixel.isStrong)
                    {
                        bool isYellowStrong;
                        tk2dSprite sprite = this._gridLevel.SetPixelToNormalAndReturn(position, out isYellowStrong);
                        this._AnimateEffectPixelStrong(position, sprite, !isYellowStrong);
                        Ref.gridLevel.Apply();
                    }
                }
                // вытягиваем соседей которые также являются сильными и проигрываем для них тоже самое
                List<IntVector2> newList = new List<IntVector2>();
                for (int i = 0; i < this._animPerimeterEffectPixelStrong.Count;i++)
                {
                    List<IntVector2> nearList = this._gridLevel.GetNear(this._animPerimeterEffectPixelStrong[i]);
                    for (int j = 0; j < nearList.Count; j++)
                    {
                        IntVector2 position = nearList[j];
                        // Neighbours are read after this cycle's pixels have turned normal, so
                        // pixels just converted are not queued again.
                        if (this._gridLevel.GetPixel(position).isStrong && !newList.Contains(position))
                        {
                            newList.Add(position);
                        }
                    }
                }
                // новый список
                this._animPerimeterEffectPixelStrong = newList;
            }
        }
    }

    /// <summary>
    /// Кадровая смена островов.
    /// </summary>
    private void _TickRemoveZone()
    {
        if (_zonesToRemove.Count > 0)
        {
            // Islands are taken from the end of the queue, and up to ZONE_PIXEL_REMOVE_TICK pixels
            // are taken per frame from the end of each island. For example, an island of 25 pixels
            // takes 3 frames.
            List<IntVector2> zone = _zonesToRemove[_zonesToRemove.Count - 1];
            List<IntVector2> range = new List<IntVector2>(LevelManager.ZONE_PIXEL_REMOVE_TICK);
            for (int i = 0; i < LevelManager.ZONE_PIXEL_REMOVE_TICK && zone.Count > 0; i++)
            {
                // Pixels that are already gone, for example cut by a line in the meantime, are
                // skipped so they are not removed or scored twice.
                if (_gridLevel.GetPixel(zone[zone.Count - 1]).isExists)
                {
                    range.Add(zone[zone.Count - 1]);
                }
                zone.RemoveAt(zone.Count - 1);
            }
            if (zone.Count == 0)
            {
                _zonesToRemove.RemoveAt(_zonesToRemove.Count - 1);
            }
            _RemoveZone(range);
        }
    }

    /// <summary>
    /// Удаление накоплений
    /// </summary>
    /// <param name="pixels"></param>
    private void _RemoveZone(List<IntVector2> pixels)
    {
        if (pixels != null)
        {
            RemovePixelAndScore(pixels);
        }
        _gridLevel.Apply();
    }

    /// <summary>
    /// Указанная линия попала на область
    /// </summary>
    /// <param name="start"></param>
    /// <param name="end"></param>
    /// <returns></returns>
    private GameObject[] _RayCast(Vector2 start, Vector2 end)
    {
        Vector2 direction = end - start;
        RaycastHit[] raycast = Physics.RaycastAll(start, end - start, direction.magnitude);
        if (raycast.Length > 0)
        {
            return raycast.Select(x => x.collider.gameObject).ToArray();
        }
        else
        {
            return new GameObject[0];
        }
    }

    /// <summary>
    /// Удаляем пиксели и очки (если анимка) добавляем
    /// </summary>
    /// <param name="pixels"></param>
    public void RemovePixelAndScore(List<IntVector2> pixels)
    {
        _AnimatePixelToScoreCounter(_gridLevel.RemovePixelAndGetSprite(pixels));
    }

    /// <summary>
    /// Анимация спавна и добавления очков
    /// </summary>
    /// <param name="sprites"></param>
    /// <param name="center"></param>
    public void AnimateDieEnemy(List<tk2dSprite> sprites, Vector3 center, int score)
    {
        if (score > 0)
        {
            AnimateToScore(center, score);
        }
        AnimateDestroyByPixel(sprites, center, 2500f);
    }

    /// <summary>
    /// Получить очки, анимация
    /// </summary>
    /// <param name="center"></param>
    /// <param name="score"></param>
    public void AnimateToScore(Vector3 center, int score)
    {
        tk2dSprite sprite = Ref.pool.Spawn(Ref.app.pixelScore.transform, center, Quaternion.identity).GetComponent<tk2dSprite>();
        int frame = 0;
        if (score >= 100 && score < 150)
        {
            frame = 1;
        }
        else if (score >= 150)
        {
            frame = 2;
        }
        sprite.GetComponent<tk2dSpriteAnimator>().SetFrame(frame);
        sprite.scale = Vector3.one * 2;
        _AnimatePixelToScoreCounter(sprite, Reference.Get<GameScreen>().scoreTranform.position, score, sprite.SortingOrder);
    }

    /// <summary>
    /// Анимация уничтожения по пиксельно
    /// </summary>
    /// <param name="sprites"></param>
    /// <param name="center"></param>
    /// <param name="power"></param>
    /// <param name="timeScale"></param>
    /// <param name="isIgnoreTimeScale"></param>
    public static void AnimateDestroyByPixel(List<tk2dSprite> sprites, Vector3 center, float power = 3000, float timeScale = 1f, bool isIgnoreTimeScale = false)
    {
        foreach (tk2dSprite sprite in sprites)
        {
            // Пиксель становится полупрозрачным
            Color targetColor = sprite.color;
            targetColor.a = 0f;
            // Анимация скадывания в стороны от центра разбитого объекта (врага)
            Vector3 direction = sprite.transform.position - center;
            // The push falls off with distance, power divided by (distance + 1). For example,
            // power 2500 at distance 49 moves the sprite 50 units outward.
            float subpower = power / (direction.magnitude + 1);
            float time = (UnityEngine.Random.value * 1 + 1) * timeScale;
            // The sprite returns to the pool only when the position tween completes. The color
            // tween runs for the same time.
            TweenParms toPosition = new TweenParms().Prop("position", sprite.transform.position + (direction.normalized * subpower)).OnComplete(_CompletePixelDestroyOnlyAnim_Event, sprite).AutoKill(true).Ease(EaseType.EaseOutSine);

            if (isIgnoreTimeScale)
            {
                toPosition.UpdateType(UpdateType.TimeScaleIndependentUpdate);
            }

            HOTween.To(sprite.transform, time, toPosition);

            TweenParms toColor = new TweenParms().Prop("color", targetColor).AutoKill(true).Ease(EaseType.EaseInSine);

            if (isIgnoreTimeScale)
            {
                toColor.UpdateType(UpdateType.TimeScaleIndependentUpdate);
            }

            sprite.SortingOrder = 31;
            sprite.scale = Vector2.one * UnityEngine.Random.Range(1.6f, 2.1f);
            // красим в прозрачность
            HOTween.To(sprite, time, toColor);
        }
    }

    /// <summary>
    /// Unlike _AnimatePixelToScoreCounter, this variant has no "Build" check, so every sprite
    /// passed here counts toward _scoreToAdd and adds score. It also grows the sprite from zero to
    /// double size instead of shrinking it.
    /// </summary>
    private void _AnimatePixelToScoreCounter2(tk2dSprite sprite, Vector3 targetPosition, int score = 1, int sortingOrder = -1, float speedFactor = 1f)
    {
        sprite.SortingOrder = sortingOrder;
        sprite.transform.parent = null;
        _scoreToAdd++;
        HOTween.To(sprite.transform, SPEED_PIXEL_ANIM * speedFactor, new TweenParms().Prop("position", targetPosition).SpeedBased().OnComplete(_CompletePixelAnim_Event, sprite, score).AutoKill(true).Ease(EaseType.EaseInSine));
        sprite.scale = Vector3.zero;
        HOTween.To(sprite, 0.4f, new TweenParms().Prop("scale", Vector3.one * 2).AutoKill(true).Ease(EaseType.Linear));
    }

    /// <summary>
    /// Анимация к счётчику
    /// </summary>
    /// <param name="sprite"></param>
    /// <param name="targetPosition"></param>
    private void _AnimatePixelToScoreCounter(tk2dSprite sprite, Vector3 targetPosition, int score = 1, int sortingOrder = -1, float speedFactor = 1f)
    {
        sprite.SortingOrder = sortingOrder;
        sprite.transform.parent = null;

        // Sprites named "Build" give no score. They shrink to zero and go back to the pool, and
        // _scoreToAdd is not raised for them, so star checks never wait on them.
        if (sprite.gameObject.name != "Build")
        {
            // Every increment here must be matched by the decrement in _CompletePixelAnim_Event.
            // The win branch in OnUpdate waits for isNotScoreToCounter, so a tween that never
            // completes would hold back the stars and the win screen for good.
            _scoreToAdd++;
            // SpeedBased makes the first argument a speed rather than a duration. A speedFactor of
            // 0.5 halves the speed, so the sprite takes longer to reach the counter no matter how
            // far away it starts.
            HOTween.To(sprite.transform, SPEED_PIXEL_ANIM * speedFactor, new TweenParms().Prop("position", targetPosition).SpeedBased().OnComplete(_CompletePixelAnim_Event, sprite, score).AutoKill(true).Ease(EaseType.EaseInSine));
            HOTween.To(sprite, 0.4f, new TweenParms().Prop("scale", sprite.scale * 0.5f).AutoKill(true).Ease(EaseType.Linear));
            HOTween.To(sprite.transform, 0.4f, new TweenParms().Prop("localRotation", Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(0, 360)))).AutoKill(true).Ease(EaseType.Linear));
        }
        else
        {

            HOTween.To(sprite, 0.4f, new TweenParms().Prop("scale", Vector3.zero).AutoKill(true).OnComplete(_CompletePixelDestroyOnlyAnim_Event, sprite).Ease(EaseType.Linear));
            HOTween.To(sprite.transform, 0.4f, new TweenParms().Prop("localRotation", Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.Range(0, 360)))).AutoKill(true).Ease(EaseType.Linear));
        }
    }

    public void AnimateObjectToScoreCounter(tk2dSprite sprite)
    {
        this._AnimatePixelToScoreCounter2(sprite, Reference.Get<GameScreen>().scoreTranform.position, 1, 90);
    }

    /// <summary>
    /// Анимация к счётчику
    /// </summary>
    /// <param name="sprites"></param>
    private void _AnimatePixelToScoreCounter(List<tk2dSprite> sprites)
    {
        Vector3 target = Reference.Get<GameScreen>().scoreTranform.position;
        foreach (tk2dSprite sprite in sprites)
        {
            this._AnimatePixelToScoreCounter(sprite, target, 1, -2);
        }
    }

    #region Анимация

    /// <summary>
    /// Анимация уничтожения по пиксельная
    /// </summary>
    /// <param name="data"></param>
    private static void _CompletePixelDestroyOnlyAnim_Event(TweenEvent data)
    {
        Ref.pool.Despawn(((data.parms as object[])[0] as tk2dBaseSprite).transform);
    }

    /// <summary>
    /// Анимация добавления очков
    /// </summary>
    /// <param name="data"></param>
    private void _CompletePixelAnim_Event(TweenEvent data)
    {
        Ref.pool.Despawn(((data.parms as object[])[0] as tk2dBaseSprite).transform);

        // само добавление
        Reference.Get<GameScreen>().score += (int)(data.parms as object[])[1];

        // тики счётчика
        if (_trackScore == null || _trackScore.isPause || _trackScore.isStop)
        {
            _trackScore = Ref.sound.PlaySfx("ScoreAddCounter", 0.3f);
        }
        // Each arriving sprite pushes the stop back by 0.5 s, so the tick sound keeps playing
        // while sprites are still landing and stops half a second after the last one.
        ReInvoke(() => this._TrackStop_ScoreAddCounter(), 0.5f, false);
        // This is the counterpart of the increment made when the tween started. The win flow in
        // OnUpdate waits until this count drops back to zero.
        _scoreToAdd--;
    }

    /// <summary>
    /// Остановка тиков счётчика
    /// </summary>
    private void _TrackStop_ScoreAddCounter()
    {
        if (_trackScore != null)
        {
            _trackScore.Stop();
        }
    }
    #endregion

    #region Эффекты на пикселях

    /// <summary>
    /// Эффект объявляющий о том, что пиксель сильный (красный и жёлтый).
    /// </summary>
    /// <param name="pixelPos"></param>
    private void _AnimateEffectPixelStrong(IntVector2 pixelPos, tk2dSprite sprite, bool isAnimateYellow, int sortingOrder = 1)
    {
        if (isAnimateYellow)
        {
            Vector2 globalPosition = _gridLevel.GetGlobalByLocal(pixelPos);

            Transform strong = Ref.pool.Spawn(pixelPoleYellow.transform, globalPosition, Quaternion.identity);
            tk2dSprite effect = strong.GetComponent<tk2dSprite>();
            strong.parent = enemyContainer;
            effect.scale = Vector3.one;
            effect.color = new Color(1, 1, 1, 0);
            effect.SortingOrder = sortingOrder;
            HOTween.To(effect, 0.2f, new TweenParms().AutoKill(true).Prop("scale", Vector3.one * 1.7f).Loops(2, LoopType.Yoyo));
            HOTween.To(effect, 0.4f, new TweenParms().AutoKill(true).Prop("color", Color.white).OnComplete(_StrongDespawn, strong).Loops(2, LoopType.Yoyo));
        }
        // Any strong pixel fades out over 0.8 s and is then despawned. The yellow pole is spawned
        // only when isAnimateYellow is set.
        HOTween.To(sprite, 0.8f, new TweenParms().AutoKill(true).OnComplete(_StrongDespawn, sprite.transform).Prop("color", sprite.color.SetA(0)));
    }

    private void _StrongDespawn(TweenEvent tween)
    {
        if ((tween.parms as object[])[0] != null && Ref.pool != null)
        {
            Ref.pool.Despawn((tween.parms as object[])[0] as Transform);
        }
    }

    /// <summary>
    /// Эффект объявляющий о том, что пиксель броня (нормального размера пиксель).
    /// </summary>
    /// <param name="sprites"></param>
    private void _AnimatePixelArmor(List<IntVector2> sprites)
    {
        for (int i = 0; i < sprites.Count; i++)
        {
            // Each following pixel starts 0.1 s later, so the pulse moves along the list.
            this._AnimatePixelArmor(sprites[i], sprites[0], i * LevelManager.DELAY_ARMOR_ANIM);
        }
    }

    /// <summary>
    /// Эффект объявляющий о том, что пиксель броня (нормального размера пиксель).
    /// </summary>
    /// <param name="pos"></param>
    private void _AnimatePixelArmor(IntVector2 pos, IntVector2 center, float delay)
    {
        // The pulse scale shrinks with distance from the first pixel: 2 at the center, 8 divided
        // by the distance elsewhere, kept between 1 and 3. At distance 8 or more the factor
        // reaches 1 and no effect is spawned.
        float factor = Mathf.Clamp(center == pos ? 2f : (2f / (center - pos).magnitude) * 4, 1f, 3f);
        if (factor > 1)
        {
            AnimateEffectPixelArmor(_gridLevel.GetGlobalByLocal(pos), factor, delay);
        }
    }

    private void OnDestroy()
    {
        // ОСТАНАВЛИВАЕМ счётчик перед закрытием игры.
        _TrackStop_ScoreAddCounter();
    }

    /// <summary>
    /// Анимка конца брони
    /// </summary>
    /// <param name="tween"></param>
    private void _ArmorDespawn(TweenEvent tween)
    {
        if ((tween.parms as object[])[0] != null && Ref.pool != null)
        {
            Ref.pool.Despawn((tween.parms as object[])[0] as Transform);
        }
    }

    #endregion

    /// <summary>
    /// Сложность выбранного уровня
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    private float _GetDifficult(int level)
    {
        if (level >= 295)
        {
            return 1000f;
        }
        else if (level <= 5)
        {
            // Levels up to 5 have a difficulty of 21 to 25.
            return 20 + Mathf.Clamp((float)level, 1, 10);
        }
        else
        {
            // Middle levels rise linearly from 35 toward 65 as the level approaches levelMax.
            return 35f + ((float)level / (float)Labels.levelMax) * 30;
        }
    }

    /// <summary>
    /// Эффект объявляющий о том, что пиксель броня (нормального размера пиксель).
    /// </summary>
    /// <param name="pos"></param>
    public void AnimateEffectPixelArmor(Vector2 pos, float factorScale, float delay, int sortingOrder = 1)
    {
        Transform shield = Ref.pool.Spawn(pixelPoleRed.transform, pos, Quaternion.identity);
        tk2dSprite effect = shield.GetComponent<tk2dSprite>();
        shield.parent = enemyContainer;
        effect.scale = Vector3.one;
        effect.color = new Color(1, 1, 1, 0);
        effect.SortingOrder = sortingOrder;
        HOTween.To(effect, 0.2f, new TweenParms().AutoKill(true).Prop("scale", Vector3.one * factorScale).Delay(delay).Loops(2, LoopType.Yoyo));
        HOTween.To(effect, 0.4f, new TweenParms().AutoKill(true).Prop("color", Color.white).Delay(delay).Loops(2, LoopType.Yoyo).OnComplete(_ArmorDespawn, shield));
    }

    #region Свойства
    /// <summary>
    /// Касания которые начали проведение линий
    /// </summary>
    public Dictionary<int, TouchDetail> touchLines
    {
        get
        {
            return _touchLines;
        }
    }

    /// <summary>
    /// 0 - 1
    /// </summary>
    public float complete01
    {
        get
        {
            // Progress is 0 at the start and reaches 1 once the removed share of the field equals
            // fillFactorToWin, where OnUpdate's win check fires.
            return Mathf.InverseLerp(0f, Labels.fillFactorToWin, 1 - _gridLevel.fillFactor);
        }
    }

    /// <summary>
    /// Снять с паузы
    /// </summary>
    public void Play()
    {
        _isPause = false;
        // Restores the bonus time scale instead of 1, so an active slow bonus survives a pause.
        Time.timeScale = _timeScale;
    }

    /// <summary>
    /// Поставить на паузу
    /// </summary>
    public void Pause()
    {
        _isPause = true;
        Time.timeScale = 0f;
    }

    /// <summary>
    /// Не в паузе?
    /// </summary>
    public bool isPlay
    {
        get
        {
            return !_isPause;
        }
    }

    /// <summary>
    /// Цвет уровня
    /// </summary>
    public Color levelColor
    {
        get
        {
            if (this._levelColor == null)
            {
                _levelColor = Ref.app.GetLevelColor(Labels.GetLevelInLocation(currentLevel));
            }
            return _levelColor.Value;
        }
    }
    #region Данные

    /// <summary>
    /// Статический показатель
    /// </summary>
    public static int staticCurrentLevel
    {
        get
        {
            return _currentLevel;
        }
        set
        {
            _currentLevel = value;
        }
    }

    /// <summary>
    /// Статический показатель
    /// </summary>
    public static int staticCurrentLocation
    {
        get
        {
            return Labels.GetLocation(staticCurrentLevel);
        }
    }

    /// <summary>
    ///  Уровень на котором играем
    /// </summary>
    public int currentLevel
    {
        get
        {
            return _currentLevel;
        }
        set
        {
            _currentLevel = value;
        }
    }

    /// <summary>
    ///  Локация на которой играем
    /// </summary>
    public int currentLocation
    {
        get
        {
            return LevelManager.staticCurrentLocation;
        }
    }

    /// <summary>
    /// Скорость времени
    /// </summary>
    public float timeScale
    {
        get
        {
            return _timeScale;
        }
        set
        {
            _timeScale = value;
            // While paused, Time.timeScale stays 0. The value is only stored, and Play applies it
            // later.
            if (Time.timeScale > 0)
            {
                Time.timeScale = value;
            }
        }
    }

    /// <summary>
    /// Колличества очков для добавления к звезде
    /// </summary>
    public int needScoreToStar
    {
        get
        {
            return _needScoreToStar;
        }
    }

    /// <summary>
    /// Игра завершена, так? В любом случае
    /// </summary>
    public bool isFinishGame
    {
        get
        {
            return _isFinishGame;
        }
    }
    #endregion

    #region Бонус

    /// <summary>
    /// Информация о бонусах во время игры
    /// </summary>
    /// <returns></returns>
    public Labels.BonusDetail[] GetBonus()
    {
        return Labels.bonus;
    }

    /// <summary>
    /// Активный бонус
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public BonusDetail GetActiveBonus(string id)
    {
        // First throws if the bonus is not active, so check IsActiveBonus first.
        return this._bonus.First(x => x.id == id);
    }

    /// <summary>
    /// Указанный бонус активен?
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public bool IsActiveBonus(string id)
    {
        return this._bonus.Any(x => x.id == id);
    }

    /// <summary>
    /// Активные бонусы
    /// </summary>
    /// <returns></returns>
    public List<BonusDetail> GetActiveBonus()
    {
        return _bonus;
    }

    /// <summary>
    /// Попытка добавить рандомный бонус, возможность с вероятностью BONUS_CHANGE
    /// </summary>
    /// <param name="pos"></param>
    public void TryAddRandomBonus(Vector2 pos)
    {
        // BONUS_CHANGE is above 1, so Random.value, which is at most 1, always passes. Only the
        // BONUS_MAX limit of active bonuses blocks a new one.
        if (this.GetActiveBonus().Count < LevelManager.BONUS_MAX && UnityEngine.Random.value < LevelManager.BONUS_CHANGE)
        {
            AddActiveBonus(Labels.bonus[UnityEngine.Random.Range(0, Labels.bonus.Length)].id, pos);
        }
    }

    public void AddActiveBonus(string id, Vector2 pos, bool isStart = false)
    {
        Labels.BonusDetail addBonus = Labels.bonus.First(x => x.id == id);

        // A non-duplicate bonus that is already active is ignored.
        if (addBonus.isDublicate || (!addBonus.isDublicate && !_bonus.Any(x => x.id == addBonus.id)))
        {
            switch (id)
            {
                case "stop":
                case "slow":
                    // Stop and slow exclude each other. The second one is dropped without being
                    // added.
                    if (IsActiveBonus("stop") || IsActiveBonus("slow"))
                    {
                        return;
                    }
                    // The time scale is only lowered, never raised.
                    if (this.timeScale > addBonus.special)
                    {
                        this.timeScale = addBonus.special;
                    }
                    break;
                case "2x":
                    // The multiplier comes from the bonus's special value, cast to int.
                    this._scoreMul = (int)addBonus.special;
                    break;
            }

            this._bonus.Add(new BonusDetail(addBonus.id, addBonus.timeWork, addBonus.timeWork > 0));
            Reference.Get<GameScreen>().AddActiveBonus(addBonus.id, addBonus.prefab, pos, addBonus.timeWork > 0, isStart);
            Ref.sound.PlaySfx("GetBonus", 1f);
        }
    }

    /// <summary>
    /// Удалить активный бонус и подсчитать множитель очков.
    /// </summary>
    /// <param name="id"></param>
    public void RemoveActiveBonus(string id)
    {
        if (IsActiveBonus(id))
        {
            // Only one instance is removed, even when duplicate bonuses share this id.
            this._bonus.RemoveAt(this._bonus.FindIndex(x => x.id == id));
            Reference.Get<GameScreen>().RemoveActiveBonus(id);
            switch (id)
            {
                case "armor":
                    if (!_isFinishGame)
                        Ref.sound.PlaySfx("RemoveArmorBonus", 1f);
                    break;
                case "life":
                    if (!_isFinishGame)
                        Ref.sound.PlaySfx("RemoveLifeBonus", 1f);
                    break;
                case "stop":
                case "slow":
                    {
                        // This resets the time scale to 1 unconditionally.
                        this.timeScale = 1;
                        if (!_isFinishGame)
                            Ref.sound.PlaySfx("RemoveBonus", 1f);
                    }
                    break;
                case "2x":
                    {
                        this._scoreMul = 1;
                        if (!_isFinishGame)
                            Ref.sound.PlaySfx("RemoveBonus", 1f);
                    }
                    break;
                default:
                    if (!_isFinishGame)
                        Ref.sound.PlaySfx("RemoveBonus", 1f);
                    break;
            }
        }
    }
    #endregion

    /// <summary>
    /// Указать, получена ли звезда.
    /// </summary>
    /// <param name="index"></param>
    public void SetStar(int index, bool state)
    {
        _stars[index] = state;
    }

    /// <summary>
    /// Указанная звезда была получена?
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public bool GetStar(int index)
    {
        return _stars[index];
    }

    /// <summary>
    /// Удалить действия бонусов.
    /// </summary>
    public void RemoveActionActiveBonus()
    {
        RemoveActiveBonus("build");
        RemoveActiveBonus("des");
    }

    /// <summary>
    /// Удалить все активные бонусы.
    /// </summary>
    public void RemoveAllActiveBonus()
    {
        // A copy is iterated because RemoveActiveBonus changes _bonus.
        List<BonusDetail> list = new List<BonusDetail>(this._bonus);

        foreach (var bonus in list)
        {
            RemoveActiveBonus(bonus.id);
        }
    }

    /// <summary>
    /// Колличество очков получаемых за все активные бонусы.
    /// </summary>
    /// <returns></returns>
    public int GetScoreActiveBonus()
    {
        int result = 0;

        foreach (var bonus in this._bonus)
        {
            result += Labels.bonus.First(x => x.id == bonus.id).score;
        }

        return result;
    }

    #region SCORING
    /// <summary>
    /// Нет попыток добавить очки
    /// </summary>
    public bool isNotScoreToCounter
    {
        get
        {
            return _scoreToAdd == 0;
        }
    }

    /// <summary>
    /// Победили?
    /// </summary>
    public bool isWinGame
    {
        get
        {
            return _isWinGame;
        }
    }

    /// <summary>
    /// Сложность выбранного уровня
    /// </summary>
    public float difficult
    {
        get
        {
            return this._GetDifficult(currentLevel);
        }
    }
    /// <summary>
    /// Сложность максимальная
    /// </summary>
    public float difficultMax
    {
        get
        {
            return this._GetDifficult(Labels.levelMax);
        }
    }
    /// <summary>
    /// Цвет линии
    /// </summary>
    public Color selectColorLine
    {
        get
        {
            return _selectColorLine;
        }
    }
    public Labels.TypeLine selectLine
    {
        get
        {
            return _selectLine;
        }
        set
        {
            if (_selectLine != value)
            {
                _selectLine = value;
                _selectColorLine = Labels.colorLines.First(p => p.Item1 == _selectLine).Item2;
                PlayerPrefs.SetInt("selectLine", (int)selectLine);
            }
        }
    }
    public static Labels.TypeLine GetStaticSelectLine()
    {
        return (Labels.TypeLine)PlayerPrefs.GetInt("selectLine", 0);
    }
    #endregion
    #endregion

    #region Class
    /// <summary>
    /// Хранит данные об бонусах
    /// </summary>
    public class BonusDetail
    {
        /// <summary>
        /// Работает по времени или же навсегда?
        /// </summary>
        public bool isTime;
        /// <summary>
        /// Время до которого действует бонус
        /// </summary>
        public float time;
        /// <summary>
        /// Время до которого действует бонус , максимально
        /// </summary>
        public float timeMax;
        /// <summary>
        /// ID
        /// </summary>
        public string id;

        /// <summary>
        /// Хранит данные об бонусах
        /// </summary>
        public BonusDetail(string id, float time, bool isTime)
        {
            this.id = id;
            this.time = time;
            this.timeMax = time;
            this.isTime = isTime;
        }

        #region Свойства классы
        public float complete01
        {
            get
            {
                // Goes from 1 down to 0 as the time runs out. For a bonus with a timeMax of 0, the
                // result is NaN.
                return this.time / this.timeMax;
            }
        }
        #endregion
    }

    /// <summary>
    /// Данные о начале касания
    /// </summary>
    public class TouchDetail
    {
        public bool isBreak;
        public int fingerId;
        public Vector2 startPoint;
        public Vector2 endPoint;

        /// <summary>
        /// Данные о начале касания
        /// </summary>
        public TouchDetail(int fingerId, Vector2 startPoint)
        {
            this.fingerId = fingerId;
            this.startPoint = startPoint;
            this.endPoint = startPoint;
        }

        /// <summary>
        /// Получение центра линии
        /// </summary>
        public Vector2 center
        {
            get
            {
                return (startPoint + endPoint) / 2;
            }
        }
    }
    #endregion
}
