/*
 * Builds the login stages, links each to the next and indexes them by concrete type. Stages are
 * created from the end backwards because each constructor takes its successor. The chain runs
 * internet check, server check, local hash, user info (directly or through site authorisation),
 * ArcGis check, app version check and scene load. CheckArcgisStage also receives the hash stage
 * through SetFirstStage.
 */
using System;
using System.Collections.Generic;
using MVC.Login.Svc;

namespace MVC.Login.Pipelines
{
    public class LoginPipeline
    {
        /// <summary>
        /// Six stages are registered; CheckArcgisStage and CheckAppVersionStage are reachable only
        /// through the chain, not through GetStage.
        /// </summary>
        public  Dictionary<Type, IPipelineStage> _stages = new Dictionary<Type, IPipelineStage>();

        /// <summary>
        /// This constructor leaves _stages empty.
        /// </summary>
        public LoginPipeline()
        {
            
        }
        
        public LoginPipeline(ConnectView connectView, LoginSvc loginSvc, LoginFailedView loginFailedView, NewAppVersionView newAppVersionView)
        {
            var loginBootstrap = UnityEngine.Object.FindAnyObjectByType<Login.LaunchBootstrap>();
            var loadScene = new LoadMainSceneStage();
            var checkVer = new CheckAppVersionStage(loginSvc, loginBootstrap, loadScene);
            var checkArcgis = new CheckArcgisStage(loginBootstrap, connectView, checkVer);
            var getUser = new GetUserInfoStage(loginBootstrap, connectView, loginSvc, loginFailedView, checkArcgis);
            var authorizeOnSite = new AuthorizeOnSiteAndSavePassStage(loginBootstrap, connectView, loginSvc, loginFailedView, getUser);
            var hash = new GetLocalHashStage(loginSvc, loginBootstrap, connectView,  getUser, checkArcgis, authorizeOnSite);
            
            var serverCheck = new CheckServerConnectionStage(loginBootstrap, loginSvc, loginFailedView, hash);

            var interCheck = new CheckInternetConnectionStage(connectView, loginSvc, serverCheck);
            checkArcgis.SetFirstStage(hash);
            
            AddStage(interCheck);
            AddStage(serverCheck);
            AddStage(hash);
            AddStage(getUser);
            AddStage(authorizeOnSite);
            AddStage(loadScene);
        }

        private void AddStage(IPipelineStage stage)
        {
            // Dictionary.Add throws if a second stage of the same type is added, so each type
            // appears once.
            _stages.Add(stage.GetType(), stage);
        }

        public IPipelineStage GetStage<T>() where T: IPipelineStage
        {
            // Throws KeyNotFoundException for a type that was never added.
            return _stages[typeof(T)];
        }

    }
}
