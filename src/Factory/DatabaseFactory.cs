/*
 * Creates one shared SqLiteAccessLayer and hands the same instance to every later caller until
 * DeleteInstance drops it.
 */
using Microsoft.Extensions.Logging;
using LantaVia.Storage;
using LantaVia.Storage.Db;
using LantaVia.Storage.OnlyDbModels;

namespace LantaVia.Factory;

public class DatabaseFactory
{
    private readonly ISmallDataStorage _storage;
    private readonly SqLiteToModelsMapper _mapper;
    private ILogger<DatabaseFactory> logger;
    private IDataAccessLayer _dbInstance;

    public DatabaseFactory(ISmallDataStorage storage, SqLiteToModelsMapper mapper,ILogger<DatabaseFactory> logger)
    {
        _storage = storage;
        _mapper = mapper;
        this.logger = logger;
    }

    public async Task<IDataAccessLayer> GetDatabaseInstance(string phoneNumberDefault = null,
        string ckDefault = null)
    {
        var phoneNumber = "default";
        var ck = "default";

        // Storage is read only when both arguments are null. If either is given, the layer is
        // built with the literal "default" for both values, and the arguments are not used
        // further. The reads still happen when an instance is already cached, and their values are
        // then discarded.
        if (ckDefault == null && phoneNumberDefault == null)
        {
            phoneNumber = await _storage.getPhoneNumber();
            ck = await _storage.getCk();
        }

        if (_dbInstance == null)
            _dbInstance =
                new SqLiteAccessLayer(_storage, _mapper, logger,phoneNumber, ck);

        return _dbInstance;
    }


    /// <summary>
    /// Returns true only when an instance was cached; the next GetDatabaseInstance call then builds
    /// a new one.
    /// </summary>
    public bool DeleteInstance()
    {
        if (_dbInstance != null)
        {
            _dbInstance = null;
            return true;
        }

        return false;
    }
}
