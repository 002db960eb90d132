namespace Sims3.Gameplay.ActorSystems
{
    // How a robot Sim gets about: on two legs or hovering. The two forms are 0 and 1, so a form
    // can be stored as a number and a random one drawn with a coin flip. None marks robot data
    // whose form is not known yet and Random asks for either form to be drawn. The other names
    // are the ones different callers use for the same two forms.
    public enum RobotForms
    {
        None = -1,
        Bipedal = 0,
        Hovering = 1,
        Random = 2,

        Biped = Bipedal,
        Humanoid = Bipedal,
        Servobot = Bipedal,
        Robot = Bipedal,
        Hoverbot = Hovering,
        Hover = Hovering
    }
}
