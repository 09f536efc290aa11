using UnityEngine;

public class IntelligentBehavior {
    private DifficultyLevelsFactory diffLevelFactory;

    private Transform transformCarAI { get; set; }

    public BehaviorCarControl carControl;

    public IntelligentBehavior(Transform transformCarAI) {
        this.transformCarAI = transformCarAI;
        // Only Easy assigns a factory. Any other difficulty leaves it null, and the next call then
        // throws.
        switch (Singleton<RaceManager>.Instance.typeDifficultyGame) {
            case TypeDifficulty.Easy:
                diffLevelFactory = new EasyFactory(Singleton<RaceManager>.Instance.SettingsBehaviorAIGame);
                break;

        }
        carControl = diffLevelFactory.CreateBehaviorCarControl(transformCarAI);
    }

    public void MovementBehaviorCar() {
        // The slowdown is decided before the movement step that uses it.
        this.carControl.DecideShouldSlowingDown();
        this.carControl.MovementBehaviorCar();
    }
}
