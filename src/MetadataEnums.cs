// Indices and states kept in EntityController.metadata by its subclasses.

public enum POD_STATE { IDLE, CHARGING, PAUSED, DIVING, RECOILED }

//metadata[0] of a powerup is its powerup index
public enum FEATHER_METADATA { POWERTIMER = 1 }

public enum PROPELLERMUSH_METADATA { POWERTIMER = 1 }
